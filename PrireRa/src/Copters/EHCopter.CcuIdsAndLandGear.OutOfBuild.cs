// Members of EHCopter.CcuIdsAndLandGear.cs that stay out of the build (see README). Each uses names
// that exist nowhere in this code:
// - first versions whose build copies come from other parts: HandleCANTransReply
//   (EHCopter.CanDevices; needs _missionActions), InternalCopter_CANDataReplied
//   (EHCopter.CanDevices' OnCANDataReceived; reads e.replied), DoCCUDataAsync and
//   TestCommLatencyAsync (EHCopter.CcuAndIds.OtherVersion; need a data-carrying
//   GeneratePacketAsync and PrireraCopter.WriteStreamAsync), GetParamListAsync
//   (EHCopter.CcuAndIds.OtherVersion; needs PrireraCopter.ReceivedPacket, MAV_RMTTUN,
//   InnerTuneTargets), DoLandGearCommand (EHCopter.LandGearAndTakeOff.OtherVersion; needs
//   MAV_LANDING_GEAR, _flightCommandActions, the GEAR_* values);
// - members that nothing calls: SetCCU1Async, SetCCU2Async, SetCCU1ExAsync, LockCCU, UnlockCCU
//   (need RequestNReplyManager.NewRequestID/WaitReply, CCU1ConfigParam.BitsForCCU1,
//   AircraftControlConfigPlus) and SetModeCoreAsyncOld (needs FlightMode.GetMode).
using PrireRa.FileTransfer;
using PrireRa.Geography;
using PrireRa.Models;
using PrireRa.Protocols;
using PrireRa.Protocols.MAVLink;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MAVLink;
using System.Collections.Concurrent;

namespace PrireRa.Copters
{
#pragma warning disable CS0618 // 类型或成员已过时
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        /// <summary>
        /// Routes one CAN transfer reply by its sid. For sid 0xffff06 with data bytes 4 and 5 equal
        /// to 0x03 and 0x02, it completes the pending mission action keyed by byte 0 of the reply
        /// payload, using the status in byte 4. Sid 0x9fffffa0 is ignored. Any other reply goes to
        /// the file sender and then to TrySetAsReply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task HandleCANTransReply(uint sid, byte[] data, byte seq,
            mavlink_ballcam_rpy_t stuctRpy)
        {
            if (sid == 0xffff06 && data[4] == 0x03 && data[5] == 0x02)
            {
                var pos = stuctRpy.data[0];
                var success = (EHMissionActionStatus)stuctRpy.data[4];

                // A reply whose key has no entry in _missionActions is dropped without further
                // handling.
                if (_missionActions.TryGetValue(pos, out var single))
                {
                    await single.TrySetReply(pos, success);
                }
            }
            else if (sid == 0x9fffffa0)
            {

            }
            else
            {
                // The file sender is awaited first, so TrySetAsReply runs only after it finishes.
                // That call receives byte 4 of data, so data must hold at least five bytes on this
                // path.
                await _fileSender.TryProcessAsync(seq, sid, data);
                TrySetAsReply((byte)(data[4] & byte.MaxValue), stuctRpy);
            }
        }

        /// <summary>
        /// Handler for CAN replies. It waits 80 ms, then passes the reply's sid, data, sequence and
        /// payload to HandleCANTransReply while holding a lock on this copter. Being async void, it
        /// returns to the event raiser at its first await.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void InternalCopter_CANDataReplied(object sender, CANDataRepliedEventArgs e)
        {
            await Task.Delay(80).ContinueWith((t) =>
            {
                // Only exceptions thrown before HandleCANTransReply first yields reach this catch;
                // a later failure stays inside the discarded task.
                try
                {
                    // A lock cannot span an await. The lock therefore covers only the part of
                    // HandleCANTransReply that runs before its first await, and the returned task
                    // is discarded.
                    lock (this)
                    {
                        _ = HandleCANTransReply(e.replied.sid, e.replied.data, e.replied.seq, e.replied.replyData);
                    }
                }
                catch
                {

                }
            });
        }


        /// <summary>
        /// Sends CAN_CCU1_SET_PARAM with the CCU1 bit set, the request id in param2 (through
        /// TransferToFloat), each main light's white-colour flag as 1 or 0, and each light's
        /// brightness. It then waits on the reply manager for that same request id and maps the
        /// reply code to a CCUResultType.
        /// </summary>
        public async Task<CCUResultType> SetCCU1Async(CCU1ConfigParam param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            // The timeout is passed in seconds. The default 5000 ms gives 5.0, and dividing by
            // 1000.0 keeps fractions, so 2500 gives 2.5.
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            //发送请求数据
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU1_SET_PARAM,
                    param1 = (float)param.BitsForCCU1,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = param.IsSetMainLightColorAsWhite1 ? 0x01 : 0x00,
                    param5 = param.IsSetMainLightColorAsWhite2 ? 0x01 : 0x00,
                    param6 = param.MainLightBrightness1,
                    param7 = param.MainLightBrightness2
                });
            // The wait uses a token linked to cts and repCts, which is cancelled when either
            // source is. cts must not be null because its Token is read.
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            // Reply codes: 1 is Succeeded, 2 is Failed, 3 is Cancelled, and any other value, 0
            // included, counts as Timeout. The four methods below map codes the same way.
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        /// <summary>
        /// Same send-and-wait sequence as SetCCU1Async, here for CAN_CCU2_SET_PARAM. It carries
        /// only the CCU2 bits and the request id; param4 to param7 are zero.
        /// </summary>
        public async Task<CCUResultType> SetCCU2Async(CCU2ConfigParam param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU2_SET_PARAM,
                    param1 = (float)param.BitsForCCU2,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        /// <summary>
        /// Extended CCU1 setting. The mask and its value fill param1 and param2, so the request id
        /// moves to param3, unlike in SetCCU1Async and SetCCU2Async.
        /// </summary>
        public async Task<CCUResultType> SetCCU1ExAsync(CCU1ConfigParamEx param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU1_SET_PARAM_EX,
                    param1 = param.Param1Mask,
                    param2 = param.Param1Value,
                    param3 = TransferToFloat(requestId),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        /// <summary>
        /// Sends CAN_CCU_CONFIG_PLUS with Lock in param1 and the request id in param2, then waits
        /// and maps the reply code like SetCCU1Async.
        /// </summary>
        public async Task<CCUResultType> LockCCU(CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU_CONFIG_PLUS,
                    param1 = (float)AircraftControlConfigPlus.Lock,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        /// <summary>
        /// Identical to LockCCU except that param1 carries Unlock.
        /// </summary>
        public async Task<CCUResultType> UnlockCCU(CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU_CONFIG_PLUS,
                    param1 = (float)AircraftControlConfigPlus.Unlock,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        /// <summary>
        /// Sends CAN_TRANSMIT_LARGE with the CAN id in param1 and the payload length in param2, and
        /// passes the bytes themselves as the extra argument to GeneratePacketAsync. It waits for
        /// the send only, not for any reply, and data must not be null.
        /// </summary>
        public async Task DoCCUDataAsync(uint canId, byte[] data)
        {
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_TRANSMIT_LARGE,
                param1 = canId,
                param2 = data.Length,
                param3 = 0,
                param4 = 0,
                param5 = 0,
                param6 = 0,
                param7 = 0
            }, data);
        }

        /// <summary>
        /// Writes a fixed 80-byte buffer through WriteStreamAsync 10 times untimed, then 883 times
        /// timed, and prints the elapsed milliseconds to the debug output.
        /// </summary>
        public async Task<Tuple<bool, int, int>> TestCommLatencyAsync(CancellationToken token, int millSec = 3000)
        {
            var data = new byte[80];
            for (int i = 0; i < data.Length; i++)
            {
                // Byte i holds the value i, so the buffer is the ramp 0, 1, ..., 79.
                data[i] = (byte)i;
            }

            for (int i = 0; i < 10; i++)
            {
                await _internalCopter.WriteStreamAsync(data);
            }
            // The clock starts after the warm-up writes, so the printed total covers only the 883
            // timed writes.
            DateTime now = DateTime.Now;
            for (int count = 0; count < 883; count++)
            {
                await _internalCopter.WriteStreamAsync(data);
            }
            // The per-write mean is the total divided by 883: a printed total of 1766 ms means 2
            // ms per write.
            System.Diagnostics.Debug.WriteLine($"total time = {(DateTime.Now - now).TotalMilliseconds}");

            return null;
        }

        /// <summary>
        /// Attaches a local handler to ReceivedPacket and sends DO_SET_GET_PID, whose param1 is a
        /// bit mask with one bit per requested tune target (1 &lt;&lt; target, seven targets). It
        /// then collects tuning replies for 2 seconds and passes each as one text line to
        /// GotOneParamCallBack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> GetParamListAsync(Action<string, float?> GotOneParamCallBack)
        {
            var result = false;
            // Handles three message ids, PID, MOTO_POS_PID and MOTO_KALMAN, each with its own
            // table from the tune value to a parameter name. Other ids are ignored.
            async void InternalCopter_ReceivedPacket(object sender, MAVLink.MAVLinkMessage e)
            {
                if (e.msgid == (byte)MAV_RMTTUN.PID)
                {
                    // A tune value outside the table gives null, and the packet is skipped.
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "RATE_MTOR",
                        MAV_RMTTUN.PID_I => "ATTI_RATE",
                        MAV_RMTTUN.PID_E => "GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "GPS_XY_P",
                        MAV_RMTTUN.PID_MC_OBS => "OBSMVV_P",
                        MAV_RMTTUN.PID_MC_ULD => "ULDQ_XY_P",
                        MAV_RMTTUN.PID_MC_Q => "ULSQ_XY_P",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        // param_count sets how many fields are read, param_1 up to param_N. Each
                        // is decoded from its raw bytes at offset 0 by BitConverter.ToSingle, in
                        // the machine's byte order.
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        // Example: tune PID_M with param_count 2 and values 1.5 and 0.25 gives
                        // "RATE_MTOR 1.5,0.25" under a culture whose decimal separator is a dot.
                        // TrimEnd drops the last comma, and the second callback argument is null.
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
                else if (e.msgid == (byte)MAV_RMTTUN.MOTO_POS_PID)
                {
                    // Same decoding as the PID branch; only the names differ, using MOTO_R_,
                    // HOVER_R_ and R_ prefixes.
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "MOTO_R_RATE_MTOR",
                        MAV_RMTTUN.PID_I => "MOTO_R_ATTI_RATE",
                        MAV_RMTTUN.PID_E => "MOTO_R_GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "HOVER_R_APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "HOVER_R_APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "HOVER_R_GPS_XY_P",
                        MAV_RMTTUN.PID_MC_OBS => "R_OBSMVV_P",
                        MAV_RMTTUN.PID_MC_ULD => "R_ULDQ_XY_P",
                        MAV_RMTTUN.PID_MC_Q => "R_ULSQ_XY_P",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
                else if (e.msgid == (byte)MAV_RMTTUN.MOTO_KALMAN)
                {
                    // Third table with the same decoding, for the MOTO_KALMAN message.
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "MOTO_R_AHRS_GPS_GAIN",
                        MAV_RMTTUN.PID_I => "MOTO_R_GPS_XY_P",
                        MAV_RMTTUN.PID_E => "MOTO_R_GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "MOTO_R_APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "MOTO_R_APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "ACC_FIX_APOS_P",
                        MAV_RMTTUN.PID_MC_OBS => "ACC_FIX_APOS_I",
                        MAV_RMTTUN.PID_MC_ULD => "ACC_FIX_APOS_D",
                        MAV_RMTTUN.PID_MC_Q => "ACC_FIX_APOS_MAX",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
            }
            // The handler is attached before the request goes out, so a reply that arrives right
            // after the send is not missed. The finally block detaches it even when the send
            // throws.
            try
            {
                //订阅PID参数的返回值事件
                _internalCopter.ReceivedPacket += InternalCopter_ReceivedPacket;
                //通知信控发送PID参数
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.DO_SET_GET_PID,
                    confirmation = 0,
                    param1 = 1 << (byte)InnerTuneTargets.Attitude | 1 << (byte)InnerTuneTargets.Position | 1 << (byte)InnerTuneTargets.GPS | 1 << (byte)InnerTuneTargets.Motos_Attitude | 1 << (byte)InnerTuneTargets.Motos_Position | 1 << (byte)InnerTuneTargets.Motos_GPS | 1 << (byte)InnerTuneTargets.GPS_FLYING_FIXED_OFFSET,
                    param2 = 0,
                    param3 = 0,
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
                // result becomes true once the request has been sent; it does not depend on any
                // reply arriving.
                result = true;
                // This 2-second pause is the whole collection window; replies arriving later find
                // the handler already removed.
                await Task.Delay(2000);
            }
            finally
            {
                //注销订阅的PID单个参数返回值事件
                _internalCopter.ReceivedPacket -= InternalCopter_ReceivedPacket;
            }
            return result;
        }

        /// <summary>
        /// Sends the landing-gear value as TRIGGER_CAM_STABILIZE, waits 200 ms, then looks up the
        /// flight-command action registered for the same command. If there is none, or it has no
        /// Node, it sends again, waits again and looks up again. With an action it returns
        /// TrySetReply's outcome for the command, 3 * 1000, the caller's token and the expected
        /// status; without one it returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> DoLandGearCommand(LandGearCommand command,
            LandGearStatus OkStatus,
            CancellationTokenSource cts)
        {
            // One LandGearCommand value is cast both to the wire value and to the FlightCommand
            // key. The three enums must therefore keep matching numbers for the same gear command.
            var secondary = (MAV_LANDING_GEAR)command;
            var secondaryKnowCmd = (FlightCommand)command;
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                param1 = (byte)secondary
            });
            // These pauses use CancellationToken.None, so cts cannot cut them short; cts reaches
            // only TrySetReply.
            await Task.Delay(200, CancellationToken.None);
            if (!_flightCommandActions.TryGetValue(secondaryKnowCmd, out var action) || action.Node == null)
            {
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                    param1 = (byte)secondary
                });
                await Task.Delay(200, CancellationToken.None);
                // After the second look-up, an action is used even if its Node is still null; only
                // a missing entry leads to false.
                _flightCommandActions.TryGetValue(secondaryKnowCmd, out action);
            }

            if (action == null)
            {
                return false;
            }
            return await action.TrySetReply(command,
                    3 * 1000,
                    cts.Token,
                    OkStatus);
        }

        /// <summary>
        /// Sends command 176 with param1 packing the mode number into both its upper and lower 16
        /// bits, and returns true without waiting for an acknowledgement. Returning_to_home returns
        /// true at once and sends nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> SetModeCoreAsyncOld(FlightMode mode, int millisecondsTimeout = 5000)
        {
            float param1;
            if (mode.GetMode() == EHMode.HoveringMode.Returning_to_home)
            {
                return true;
            }
            // Example: mode 3 gives (3 << 16) | 3 = 196611. The float holds such values exactly
            // while the mode is below 256, since the result then stays under 2^24.
            param1 = (uint)mode.GetMode() << 16 | (uint)mode.GetMode();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = 176,
                param1 = param1
            });
            return true;
        }

    }
#pragma warning restore CS0618 // 类型或成员已过时
}
