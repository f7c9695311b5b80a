using System;
using System.ComponentModel;
using System.Threading.Tasks;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Geography;
using PrireRa.TypeExtensions;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter,
        ICopterStatus, IVisibleStatus, ILocation, ILocation2D,
        IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager,
        ICopterMissionActions, ICopterCommunication,
        INotifyPropertyChanged, IDisposable
    {
        #region EHCopter 主体
        public async Task SetChannelsAsync()
        {
            // Sends nothing until the internal copter exists and reports BInitChannel.
            if ((this._internalCopter != null) && this._internalCopter.BInitChannel)
            {
                // The new flight controller path takes only channels 1 to 8; the old path takes
                // all 16.
                if (IsNewFCS)
                {
                    await this._internalCopter.SetChannelsAsync(this.DesiredChannel1, this.DesiredChannel2, this.DesiredChannel3, this.DesiredChannel4, this.DesiredChannel5, this.DesiredChannel6, this.DesiredChannel7, this.DesiredChannel8).ConfigureAwait(false);
                }
                else
                {
                    await this._internalCopter.SetChannelsAsyncOld(this.DesiredChannel1, this.DesiredChannel2, this.DesiredChannel3, this.DesiredChannel4, this.DesiredChannel5, this.DesiredChannel6, this.DesiredChannel7, this.DesiredChannel8,
                    this.DesiredChannel9, this.DesiredChannel10, this.DesiredChannel11, this.DesiredChannel12, this.DesiredChannel13, this.DesiredChannel14, this.DesiredChannel15, this.DesiredChannel16).ConfigureAwait(false);
                }
            }
        }

        public async Task SetChannelsAsync(
            ushort? ch1, ushort? ch2, ushort? ch3, ushort? ch4,
            ushort? ch5, ushort? ch6, ushort? ch7, ushort? ch8,
            ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null,
            ushort? ch13 = null, ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null)
        {
            // Unlike the parameterless overload, this does not check _internalCopter or
            // BInitChannel first.
            if (IsNewFCS)
            {
                await this._internalCopter.SetChannelsAsync(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8).ConfigureAwait(false);
            }
            else
            {
                await this._internalCopter.SetChannelsAsyncOld(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8,
                    ch9, ch10, ch11, ch12, ch13, ch14, ch15, ch16).ConfigureAwait(false);
            }
        }

        public async Task SetParam3Async(string paramName, float paramValue, int millisecondsTimeout)
        {
            await this._internalCopter.SetParam3Async(paramName, paramValue, millisecondsTimeout);
        }

        public async Task PairAsync()
        {
            // Repeated calls while pairing is already under way send nothing; IsPairing is set
            // before the await so a second call that arrives meanwhile is also skipped.
            if (!this.IsPairing)
            {
                this.IsPairing = true;
                var pkt = new mavlink_set_pair_t() { pair = 1 };

                Log(string.Format("Copter[{0}]::PairAsync", this.IsConnected));
                await this._internalCopter.GeneratePacketAsync(201, pkt).ConfigureAwait(false);
            }
        }

        public async Task PairingCancelAsync()
        {
            // Cancel only sends when pairing is in progress; the same packet id 201 is used with
            // pair set to 0.
            if (this.IsPairing)
            {
                this.IsPairing = false;
                var pkt = new mavlink_set_pair_t() { pair = 0 };
                Log(string.Format("Copter[{0}]::PairAsync", this.IsConnected));
                await this._internalCopter.GeneratePacketAsync(201, pkt).ConfigureAwait(false);
            }
        }

        public async Task<bool> TakeOffAsync(float alt)
        {
            if (this.IsNewFCS)
            {
                // The altitude is stored for later use, since SendTakeOffMessageAsync takes no
                // arguments.
                this._takeOffAlt = alt;
                // 很多情况下，VDF发起的起飞，都是从FLYHOLDING状态下进行的。
                this.DesiredState = CopterState.TAKING_OFF;

                // On these two models takeoff is sent only when channels 1 to 4 all read
                // ChannelTrimValue; otherwise nothing is sent and the method returns false with
                // DesiredState already set to TAKING_OFF.
                if (this.CopterType == PrireRaCopterType.QM4C_PATROL || this.CopterType == PrireRaCopterType.QM4C_MISSION)
                {
                    // 在发布起飞消息之前最好能保证遥控都是在中位位置
                    if (this.Channel1 == ChannelTrimValue && this.Channel2 == ChannelTrimValue && this.Channel3 == ChannelTrimValue && this.Channel4 == ChannelTrimValue)
                    {
                        // Takeoff is sent before the sticks are re-centred, and both calls go out
                        // together.
                        await this.SendTakeOffMessageAsync().ConfigureAwait(false);

                        // Channels 5 to 16 are null here, so only the four stick channels are set.
                        await this.SetChannelsAsync(ChannelTrimValue,
                                ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, null, null, null, null, 
                                null, null, null, null, null, null, null, null).ConfigureAwait(false);

                        return true;
                    }
                }
                else
                { 
                    await this.SendTakeOffMessageAsync().ConfigureAwait(false);
                    // 合并发送
                    await this.SetChannelsAsync(ChannelTrimValue,
                                ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, null, null, null, null,
                                null, null, null, null, null, null, null, null).ConfigureAwait(false);
                    return true;
                }

                return false;
            }
            else
            {
                // Older flight controllers skip the centring check and use the old takeoff path,
                // whose result is passed through.
                var result = await this.TakeOffAsyncOld(alt).ConfigureAwait(false);
                return result;
            }
        }

        public async Task CircleAsync(double lat, double lng, uint radius, short rate)
        {
            if (this._internalCopter != null)
            {
                var pkt = new mavlink_circle_cmd_t()
                {
                    center_lat = (int)(lat * 1e7),
                    center_lng = (int)(lng * 1e7),
                    radius = radius,
                    rate = rate
                };
                await this._internalCopter.GeneratePacketAsync(211, pkt);
            }
        }

        public async Task InterruptLowPowerReturnAsync()
        {
            await this._internalCopter.DoInterruptOrRecoverLowPowerReturn(true).ConfigureAwait(false);
        }

        public async Task RecoverLowPowerReturnAsync()
        {
            await this._internalCopter.DoInterruptOrRecoverLowPowerReturn(false).ConfigureAwait(false);
        }

        public async Task<uint?> GetFlightTimeAsync(int milliSeconds)
        {
            var pkt = new mavlink_common_request_t()
            {
                request_name = "flightTime",
            };
            // Only replies whose target_sys equals the request's target_system are accepted, so
            // replies meant for another system are ignored.
            var handler = GenerateResponseHandler<mavlink_set_FlightTime_t, uint>(
                (s, e) => s.onReceive_SetFlightTime += e,
                (s, e) => s.onReceive_SetFlightTime -= e,
                target: pkt.target_system,
                extraCondition: p => p.target_sys == pkt.target_system,
                func: p => p.flightTime);
            Exception error = null;
            uint? result = null;
            // The handler is called three times: first before sending with IsAfterSend false, then
            // after sending to get the task to await, and last in finally with the error and
            // result. The order lets the handler subscribe before the request goes out and
            // unsubscribe whatever happens.
            handler(new CopterGetResponseEventArgs()
            {
                IsAfterSend = false,
                Error = null,
                Value = null
            });
            try
            {
                this._internalCopter.SendCommonRequest(pkt);
                result = await handler(new CopterGetResponseEventArgs()
                {
                    IsAfterSend = true,
                    Error = null,
                    Value = null
                }).WaitAsync(milliSeconds).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Runs even on timeout or send failure, so the caught exception reaches the
                // handler here and the method itself returns null instead of throwing.
                await handler(new CopterGetResponseEventArgs()
                {
                    IsAfterSend = true,
                    Error = error,
                    Value = result
                }).ConfigureAwait(false);
            }
            return result;
        }
        #endregion
    }
}
