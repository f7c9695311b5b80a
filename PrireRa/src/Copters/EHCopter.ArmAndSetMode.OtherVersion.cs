/*
 * Arms the copter, flies it to a guided point, takes off and changes flight mode, picking one of
 * two paths by IsNewFCS. PrepareAndArmAsync decides from copter type and firmware whether the
 * new-FCS sequence applies, then gets a mode and centers four channels before arming through
 * _internalCopter. On the new path, SetModeAsync sends a mode message and awaits the task it
 * stores in _mainLoop.TaskSetMode, so its result comes from whatever completes that task.
 * OnStateHoldingChanged hovers once the held state is airborne and MissionOK is set.
 */
using System;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter, ICopterStatus, IVisibleStatus, PrireRa.Geography.ILocation, PrireRa.Geography.ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        private async Task PrepareAndArmAsync()
        {
            bool am;
            // F8P and F10D qualify whatever their firmware; other types need firmware of at least
            // 0x5020000, or, for Spark only, at least 0x5000B04.
            if (CopterType == PrireRaCopterType.F8P || CopterType == PrireRaCopterType.F10D)
            {
                am = true;
            }
            else
            {
                var nu = FirmwareVersion;
                var hg = 0x5020000u;
                if (nu >= hg && nu != null)
                {
                    am = true;
                }
                else
                {
                    am = CopterType == PrireRaCopterType.Spark && (FirmwareVersion >= 0x5000B04u && FirmwareVersion != null);
                }
            }
            bool cx = am;
            // MissionOK is cleared before any mode change, so OnStateHoldingChanged cannot start a
            // hover while arming is under way.
            if (IsNewFCS)
            {
                DesiredState = CopterState.Ready;
                MissionOK = false;
            }
            if (IsNewFCS && cx)
            {
                // In BUTTON mode no mode request is sent; otherwise POSITION must be confirmed
                // within 2000 ms. If any step returns false, arming is skipped and nothing is
                // reported.
                if (Mode == FlightMode.BUTTON || await SetModeAsync(FlightMode.POSITION, 2000).ConfigureAwait(false))
                {
                    if (await MakeSureToSetChannelsTo1500(4).ConfigureAwait(false))
                    {
                        await _internalCopter.DoARMAsync(true).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // For old firmware.
                if (await MakeSureToSetChannelsTo1500(4).ConfigureAwait(false))
                {
                    // The old sequence centers the channels first, then needs ALT_HOLD within 1000
                    // ms.
                    if (await SetModeAsync(FlightMode.ALT_HOLD, 1000).ConfigureAwait(false))
                    {
                        await _internalCopter.DoARMAsync(true).ConfigureAwait(false);
                    }
                }
            }
        }

        private async Task FlyToCoreAsync(float alt, double lat, double lng)
        {
            // While emergency hover is active the call does nothing.
            if (!IsEmergencyHoverActive)
            {
                if (ApType == ApType.mc)
                {
                    // The mode result is not checked, so the waypoint is sent either way.
                    await SetModeAsync(FlightMode.GUIDED, 2000);
                    await Task.Delay(50).ConfigureAwait(false);
                }
                else if (ApType == ApType.fw)
                {
                    await SetModeAsync(FlightMode.CRUISE, 2000);
                    await Task.Delay(50).ConfigureAwait(false);
                }
                // b2 is 1 only for ApType.mc, and p2 is 1 only for an mc F202; for example, an fw
                // copter sends 0 and 0.
                byte b2 = (byte)(ApType == ApType.mc ? 1 : 0);
                int p2 = ApType == ApType.mc && CopterType == PrireRaCopterType.F202 ? 1 : 0;
                await _internalCopter.SetGuidedModeWPAsync(
                    new TaskTools.Utilities.Locationwp()
                    {
                        alt = alt,
                        id = 0x10,
                        lat = lat,
                        lng = lng,
                        p2 = p2
                    },
                    b2
                ).ConfigureAwait(false);
            }
        }
        private async Task TakeOffCoreAsync()
        {
            // The take-off altitude goes in the last parameter slot.
            await _internalCopter
                .DoCommandAsync(PrireRa.Protocols.MAVLink.MAV_CMD.TAKEOFF, 0, 0, 0, -1, 0, 0, _takeOffAlt)
                .ConfigureAwait(false);
        }

        private async Task<bool> SetModeAsync(FlightMode mode, int millisecondsTimeout)
        {
            if (IsNewFCS)
            {
                // A pending request for the same mode is awaited again, with no second message.
                // When TaskSetMode is null, Data is null and the else branch runs.
                if (_mainLoop.TaskSetMode?.Data == mode)
                {
                    return await _mainLoop.TaskSetMode;
                }
                else
                {
                    // A pending request for another mode is completed with false, so its awaiter
                    // sees failure. The deadline is then stored as now plus the timeout, e.g. 2000
                    // ms.
                    _mainLoop.TaskSetMode?.Complete(false);
                    _mainLoop.EndTimeOfSetMode = DateTime.Now.AddMilliseconds(millisecondsTimeout);
                    _mainLoop.MilliSecondsTimeOutOfSetMode = millisecondsTimeout;
                    await SendSetModeMessageAsync(mode).ConfigureAwait(false);
                    return await (_mainLoop.TaskSetMode =
                        new TaskWithSettableResult<FlightMode, bool> {Data = mode});
                }

            }
            else
            {
                return await SetModeCoreAsyncOld(mode, millisecondsTimeout);
            }
        }

        private async void OnStateHoldingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // awq runs on every property change, before the name is checked.
            awq(sender, e);
            // The new FCS hovers from InAir and the old one from Flying; both also need MissionOK.
            if (e.PropertyName == nameof(StateHoldingInMilliseconds))
            {
                if (IsNewFCS)
                {
                    if (State == CopterState.InAir && MissionOK)
                    {
                        await HoverAsync().ConfigureAwait(false);
                    }
                }
                else if (State == CopterState.Flying && MissionOK)
                {
                    await HoverAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
