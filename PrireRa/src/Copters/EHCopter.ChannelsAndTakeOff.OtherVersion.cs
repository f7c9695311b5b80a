/*
 * Sends RC channel values to the flight controller and asks it for its flight time. Both channel
 * methods pick a call by IsNewFCS: eight channels when it is true, the older sixteen-channel call
 * when it is false. GetFlightTimeAsync sends a named request and waits for a matching reply within
 * a timeout. Its response handler is called in three stages: before the send, after the send while
 * waiting for the value, and at the end with the result or error.
 */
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
        /// <summary>
        /// Uses the DesiredChannel properties and does nothing unless _internalCopter exists and
        /// BInitChannel is set.
        /// </summary>
        public async Task SetChannelsAsync()
        {
            if ((this._internalCopter != null) && this._internalCopter.BInitChannel)
            {
                if (IsNewFCS)
                {
                    // In this branch DesiredChannel9 to DesiredChannel16 are not sent.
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
            // Unlike the parameterless overload, this one does not check _internalCopter or
            // BInitChannel first.
            if (IsNewFCS)
            {
                // ch9 to ch16 are ignored here, so they only matter when IsNewFCS is false.
                await this._internalCopter.SetChannelsAsync(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8).ConfigureAwait(false);
            }
            else
            {
                await this._internalCopter.SetChannelsAsyncOld(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8,
                    ch9, ch10, ch11, ch12, ch13, ch14, ch15, ch16).ConfigureAwait(false);
            }
        }








        public async Task<uint?> GetFlightTimeAsync(int milliSeconds)
        {
            var pkt = new mavlink_common_request_t()
            {
                request_name = "flightTime",
            };
            // The handler attaches to and detaches from onReceive_SetFlightTime. It accepts only
            // packets whose target_sys equals the request's target_system, and it takes flightTime
            // as the value.
            var handler = GenerateResponseHandler<mavlink_set_FlightTime_t, uint>(
                (s, e) => s.onReceive_SetFlightTime += e,
                (s, e) => s.onReceive_SetFlightTime -= e,
                target: pkt.target_system,
                extraCondition: p => p.target_sys == pkt.target_system,
                func: p => p.flightTime);
            Exception error = null;
            uint? result = null;
            // First stage, run before SendCommonRequest, with IsAfterSend false and no value.
            handler(new CopterGetResponseEventArgs()
            {
                IsAfterSend = false,
                Error = null,
                Value = null
            });
            try
            {
                this._internalCopter.SendCommonRequest(pkt);
                // The wait is limited to milliSeconds; a timeout or a send failure ends up in the
                // catch below.
                result = await handler(new CopterGetResponseEventArgs()
                {
                    IsAfterSend = true,
                    Error = null,
                    Value = null
                }).WaitAsync(milliSeconds).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is stored, not rethrown, so result stays null.
                error = ex;
            }
            finally
            {
                // Runs on success and on failure, giving the handler the final error and result.
                await handler(new CopterGetResponseEventArgs()
                {
                    IsAfterSend = true,
                    Error = error,
                    Value = result
                }).ConfigureAwait(false);
            }
            // Null means no reply arrived in time or an error occurred; the caller cannot tell
            // which.
            return result;
        }
        #endregion
    }
}
