/*
 * Drives the landing gear and watches a takeoff. A gear command is resent until an event reports
 * it received, then status is polled until the wanted state is reported. The IsOperatingLandGear
 * flag turns away a new gear call while one is running. Takeoff starts a background loop that
 * decides the outcome from the lock state, altitude, elapsed time and flight mode.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;

using PrireRa.Geography;
using PrireRa.Contract;
using PrireraCopter;
using PrireRa.CoreModule;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart
    {



        public override async Task CloseLandGearAsync(CancellationTokenSource cts = null)
        {
            await DoLandGearCommand(LandGearCommand.Close, LandGearStatus.Closed, cts);
        }

        public override async Task OpenLandGearAsync(CancellationTokenSource cts = null)
        {
            await DoLandGearCommand(LandGearCommand.Open, LandGearStatus.Opened, cts);
        }

        /// <summary>
        /// Returns true only when OkStatus is reported. It returns false when there is no internal
        /// copter, a gear operation is already running, retries run out, or a delay is cancelled.
        /// The two public wrappers discard this result.
        /// </summary>
        async Task<bool> DoLandGearCommand(LandGearCommand command, LandGearStatus OkStatus, CancellationTokenSource cts)
        {
            var queue = _internalCopter;

            if (queue == null || IsOperatingLandGear)
                return false;

            IsOperatingLandGear = true;

            if (cts == null)
                cts = new CancellationTokenSource();

            var currentLandGearStatus = LandGearStatus.Unknown;
            // Records the latest status raised by the internal copter. Both loops read it after
            // each delay.
            EventHandler<LandGearEventArgs> handler = (s, e) =>
            {
                currentLandGearStatus = e.Status;
            };

            try
            {
                queue.RecievedLandGearEvent += handler;
                int tryCount = 6;
                bool bok = false;
                bool received = false;
                // Post-decrement with >= 0 runs the body for 6 down to 0, so there are seven sends
                // spaced 500 ms apart, about 3.5 s in all.
                while (tryCount-- >= 0)
                {
                    await queue.DoLandGearCommandAsync(command);
                    await Task.Delay(500, cts.Token);
                    if (currentLandGearStatus == LandGearStatus.ReceivedAndDoing)
                    {
                        received = true;
                        break;
                    }
                }

                if (received)
                {
                    tryCount = 15;
                    // The status is reset so that only replies to the status requests below can
                    // match OkStatus.
                    currentLandGearStatus = LandGearStatus.Unknown;
                    // A start value of 15 gives sixteen polls every 2 s, about 32 s before giving
                    // up.
                    while (tryCount-- >= 0)
                    {
                        await queue.DoLandGearCommandAsync(LandGearCommand.RequestStatus);
                        await Task.Delay(2000, cts.Token);
                        if (currentLandGearStatus == OkStatus)
                        {
                            bok = true;
                            break;
                        }
                    }
                }

                return bok;
            }
            catch (TaskCanceledException)
            { }
            finally
            {
                // Runs on every exit, including cancellation, so the handler does not pile up and
                // later gear calls are not refused.
                queue.RecievedLandGearEvent -= handler;
                IsOperatingLandGear = false;
            }
            // Reached only after a cancelled delay was caught.
            return false;
        }

        async Task DoMobileControlAsync()
        {
            var cq = this._internalCopter;
            // Sends nothing until the internal copter reports its channel initialised.
            if (cq != null && cq.BInitChannel)
            {
                await this._internalCopter.SetMobileControlAsync(DesiredChannel1, DesiredChannel2, DesiredChannel3, DesiredChannel4, DesiredChannel5, DesiredChannel6, DesiredChannel7, DesiredChannel8, DesiredYaw).ConfigureAwait(false);
            }
        }


        public async Task<bool> TakeOffAsync(float alt)
        {
            // Snapshot of the takeoff counter. If the counter changes while the loop runs, this
            // monitor stops.
            var currentTakeOffCount = this._takeOffCount;
            // Not awaited, so the method returns true at once whatever the takeoff outcome.
            Task.Run(async () =>
            {
                DateTime start = DateTime.Now;
                // Timeout in seconds scales with the target altitude, for example alt 14 gives 14
                // / 0.7 = 20 s.
                var timeout = alt / 0.7;

                while (this.State == CopterState.TakingOff && currentTakeOffCount == this._takeOffCount)
                {
                    // If the copter is still locked 4 s after the start, the takeoff is marked
                    // BlockedByOperating.
                    if (this.IsUnlocked == false && start.AddSeconds(4) <= DateTime.Now)
                    {
                        this._forcedState = null;
                        this.State = CopterState.BlockedByOperating;
                        break;
                    }

                    // Reaching within 2 m of the target, or timing out, clears the forced state
                    // but leaves State unchanged.
                    if (start.AddSeconds(timeout) <= DateTime.Now || Math.Abs(this.Altitude - alt) < 2)
                    {
                        this._forcedState = null;
                        break;
                    }
                    else if (this.Mode == FlightMode.MANUAL || 
                        this.Mode == FlightMode.POSITION || 
                        this.Mode == FlightMode.PIC_ALTITUDE || 
                        this.Mode == FlightMode.ATTITUDE || 
                        this.Mode == FlightMode.PIC_SPEED ||
                        this.Mode == FlightMode.POSI_HITTING_CONTROL
                        )
                    {
                        this._forcedState = null;
                        // MANUAL, PIC_ALTITUDE and PIC_SPEED map to TakingOff_ManualOrHandsFree.
                        // POSITION, ATTITUDE and POSI_HITTING_CONTROL map to TakingOff_Gyroscope.
                        if (this.Mode == FlightMode.MANUAL ||
                            this.Mode == FlightMode.PIC_ALTITUDE ||
                            this.Mode == FlightMode.PIC_SPEED)
                            this.State = CopterState.TakingOff_ManualOrHandsFree;
                        else
                            this.State = CopterState.TakingOff_Gyroscope;
                        break;
                    }
                    else
                    {
                        // Polls the conditions every 50 ms until one of them ends the loop.
                        await Task.Delay(50).ConfigureAwait(false);
                    }
                }
            }).Forget(() =>
            {
                this._currentActionCTS = null;
            });

            return true;
        }

    }
}
