/*
 * Sends flight commands for this copter through `_internalCopter`: a fence point packet, a
 * return-home variant, a forced landing, hover adjustments, an ID request, and the arming
 * handshake. Most methods do nothing when `_internalCopter` is null or the required mode is not
 * active, and they give no error. `HandshakeAsync` picks one of three sequences from the copter
 * name and type. Each sequence sets channel values, waits 50 ms, then arms; two of the three first
 * need a successful mode switch.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using PrireRa.Geography;
using PrireRa.Models;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart
    {
        /// <summary>
        /// Only the PRIRERA_RIGHT autopilot type gets the packet; other types return without
        /// sending. Coordinates become degrees times 1e7 and altitude becomes thousandths, and the
        /// int cast truncates toward zero: for example, 31.2345678 becomes 312345678 and 12.5
        /// becomes 12500.
        /// </summary>
        public async Task SetAircraftFenceAsync(double lat, double lng, float alt, byte fenceType)
        {
            if (this.ApType == ApType.MAV_AUTOPILOT_PRIRERA_RIGHT && this._internalCopter != null)
            {
                await this._internalCopter.GeneratePacketAsync<mavlink_prirera_fence_data_t>((byte)PRIRERA_MSG.PRIRERA_MSG_FENCE_DATA, new mavlink_prirera_fence_data_t()
                {
                    lat = (int)(lat * 1e7),
                    lng = (int)(lng * 1e7),
                    alt = (int)(alt * 1000),
                    type = 1,//me
                    in_fence = fenceType
                });
            }
        }
        /// <summary>
        /// 请求返航
        /// </summary>
        /// <returns></returns>
        public async Task RtlAsync(RtlType type)
        {
            if (_internalCopter != null)
            {
                MAV_CMD? cmd = null;
                // Any enum value without a case leaves `cmd` null, so the `HasValue` check below
                // sends nothing.
                switch (type)
                {
                    case RtlType.ReturnToTakeoff:
                        cmd = MAV_CMD.RETURN_TO_LAUNCH;
                        break;
                    case RtlType.ReturnToRally:
                        cmd = MAV_CMD.RETURN_TO_RALLY;
                        break;
                    case RtlType.ReturnNearby:
                        cmd = MAV_CMD.RETURN_NEARBY;
                        break;
                }

                if (cmd.HasValue)
                {
                    // All three return commands send zeros for every given parameter; only the
                    // command id differs.
                    await _internalCopter.DoCommandAsync(
                       cmd.Value,
                       0f/*p1*/, 0f/*p2*/, 0f
                       ).ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// 锁桨降落（不等到电量告警）
        /// </summary>
        /// <returns></returns>
        public async Task ForceDisarmAsync()
        {
            if (_internalCopter != null)
            {
                // Unlike `RtlAsync`, this has no type switch, so any non-null `_internalCopter`
                // receives FORCE_TO_LAND.
                await _internalCopter.DoCommandAsync(
                  MAV_CMD.FORCE_TO_LAND,
                  0f/*p1*/, 0f/*p2*/, 0f
                  ).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// 前进变量(左+右-) 0~10.0
        /// 前进变量(下+上-) 0~10.0
        /// 包含飞机编号
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="seq"></param>
        /// <param name="cmm"></param>
        /// <returns></returns>
        public async Task SetForewardAndHeightAsync(float p1, float p2, int seq, EHHoverCommand cmm)
        {
            // Commands are dropped without notice unless `Mode` is GUIDED_HOVER when the call
            // starts.
            if (this._internalCopter != null && Mode == FlightMode.GUIDED_HOVER)
            {
                switch (cmm)
                {
                    case EHHoverCommand.HeadTo:
                        // `seq` is an int passed where the command parameters are floats, so it is
                        // converted implicitly. `p2` is ignored for HeadTo and HeightTo.
                        await _internalCopter.DoCommandAsync(
                           MAV_CMD.DO_CHANGE_HEAD,
                           p1 /*head*/, seq /*me*/, 0f, 0f, 0f, 0f, 0f
                           ).ConfigureAwait(false);
                        break;
                    case EHHoverCommand.HeightTo:
                        await _internalCopter.DoCommandAsync(
                            MAV_CMD.DO_CHANGE_HEIGHT,
                            p1 /*height*/, /*p2*/seq/*seq*/, 0f, 0f, 0f, 0f, 0f
                            ).ConfigureAwait(false);
                        break;
                    case EHHoverCommand.LateralMovement:
                        // Lateral movement is the only case that uses `p2`, which shifts `seq` to
                        // the third parameter. Enum values without a case send nothing.
                        await _internalCopter.DoCommandAsync(
                        MAV_CMD.DO_LATERAL_MOVEMENT,
                        p1 /* lateral_move */, p2 /*longitudinal_move*/, seq /*me*/, 0f, 0f, 0f, 0f
                        ).ConfigureAwait(false);
                        break;
                }
            }
        }
        /// <summary>
		/// 获取设备唯一id（16位16进制，每2位16进制表示一个byte），必须是机体信息通道建立（飞机通电）
		/// </summary>
		/// <param name="requestCopterID">请求更改ID，不更改请传null</param>
		/// <returns></returns>
		public async Task RequestCopterIDAsync(string requestCopterID)
        {
            // Indexes 0 through 5 are read below, so the array this fills must hold at least six
            // values, which map to parameters p2 to p7.
            SetRequestIdToFloatArray(requestCopterID, out float[] requestCopterIDs);
            // There is no null check on `_internalCopter` here, unlike the other commands in this
            // class.
            await _internalCopter.DoCommandAsync(
                MAV_CMD.GET_COPTER_ID,
                0f/*p1*/,
                requestCopterIDs[0]/*p2*/,
                requestCopterIDs[1]/*p3*/,
                requestCopterIDs[2]/*p4*/,
                requestCopterIDs[3]/*p5*/,
                requestCopterIDs[4]/*p6*/,
                requestCopterIDs[5]/*p7*/
                ).ConfigureAwait(false);
        }
        protected override Task HandshakeAsync()
        {

            // The CopterNameMTR4K11 name or the MT type selects the first sequence; every other
            // copter goes to the second branch.
            if (CopterName == SpecialCopterNames.CopterNameMTR4K11 ||
                CopterType == CopterType.MT)//产测机
            {
                // The work runs through `Task.Run`, so the returned task finishes only after
                // arming has been requested or the mode switch has failed.
                return Task.Run(async () =>
                {
                    // Channels are set and arming is requested only if the switch to MCC_QC
                    // reports success with the 2000 argument; otherwise the task ends quietly.
                    if (await SetModeAsync(FlightMode.MCC_QC, 2000).ConfigureAwait(false))
                    {
                        // Channels 1, 2 and 4 get the trim value, channels 3 and 8 get the
                        // minimum, and null is passed for the rest.
                        await SetChannelsAsync(
                            ChannelTrimValue/*CHan1*/,
                            ChannelTrimValue/*CHan2*/,
                            ChannelMinValue, /*CHan3*/
                            ChannelTrimValue,/*CHan4*/
                            null, /*CHan5*/
                            null,/*CHan6*/
                            null,/*CHan7*/
                            ChannelMinValue,/*CHan8*/
                            null, /*CHan9*/
                            null,/*CHan10*/
                            null,/*CHan11*/
                            null,/*CHan12*/
                            null,/*CHan13*/
                            null, /*CHan14*/
                            null, /*CHan15*/
                            null/*CHan16*/
                            ).ConfigureAwait(false);

                        // The 50 ms pause separates the channel write from the arm request.
                        await Task.Delay(50).ConfigureAwait(false);
                        // The result of `DoARMAsync` is not checked, so a refused arm still
                        // completes the handshake task.
                        await _internalCopter.DoARMAsync(true).ConfigureAwait(false);
                    }
                });
            }
            else
            {
                return Task.Run(async () =>
                {
                    // TX2 copters need the HOLD_FOR_TX2 mode switch to succeed before anything
                    // else is sent.
                    if (this.CopterType == CopterType.TX2)
                    {
                        if (await SetModeAsync(FlightMode.HOLD_FOR_TX2, 2000).ConfigureAwait(false))
                        {
                            // This branch calls `SetChannelsAsyncInner` instead of
                            // `SetChannelsAsync`. It sets the same channels as the first branch
                            // except channel 8, which gets null here.
                            await SetChannelsAsyncInner(
                                ChannelTrimValue/*CHan1*/,
                                ChannelTrimValue/*CHan2*/,
                                ChannelMinValue, /*CHan3*/
                                ChannelTrimValue,/*CHan4*/
                                null, /*CHan5*/
                                null,/*CHan6*/
                                null,/*CHan7*/
                                null,/*CHan8*/
                                null, /*CHan9*/
                                null,/*CHan10*/
                                null,/*CHan11*/
                                null,/*CHan12*/
                                null,/*CHan13*/
                                null, /*CHan14*/
                                null, /*CHan15*/
                                null/*CHan16*/
                                ).ConfigureAwait(false);

                            await Task.Delay(50).ConfigureAwait(false);
                            await _internalCopter.DoARMAsync(true).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // Other copters skip the mode switch entirely. Only channel 3 is set, to
                        // the minimum.
                        await SetChannelsAsync(
                           null/*CHan1*/,
                           null/*CHan2*/,
                           ChannelMinValue, /*CHan3*/
                           null,/*CHan4*/
                           null, /*CHan5*/
                           null,/*CHan6*/
                           null,/*CHan7*/
                           null,/*CHan8*/
                           null, /*CHan9*/
                           null,/*CHan10*/
                           null,/*CHan11*/
                           null,/*CHan12*/
                           null,/*CHan13*/
                           null, /*CHan14*/
                           null, /*CHan15*/
                           null/*CHan16*/
                           ).ConfigureAwait(false);

                        await Task.Delay(50).ConfigureAwait(false);

                        // Arming here always follows the channel write and delay, because no prior
                        // success check gates it.
                        await _internalCopter.DoARMAsync(true).ConfigureAwait(false);
                    }
                });
            }
        }
    }// class

}// namespace
