/*
 * Runs a polling loop that, while the copter stays active, ticks every 150 ms. On each tick, if
 * the copter uses the new flight-control path, it resends set-mode, avatar, follow and take-off
 * messages as the desired state calls for. Each message is throttled by its own last-sent time in
 * IntervalManager, so a tick sends it only once that interval has passed. A pending mode change
 * waits in TaskSetMode until the mode matches or EndTimeOfSetMode passes, and is then completed
 * with true or false and cleared.
 */
using System;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        // aggregated external actions
        #region external actions

        #region Arm Color Lights

        #region CCU2 配置参数相关结构体
        public partial class CCU2ConfigParam
        {
            public bool IsEnabledArmGreenLight2 { get; set; }
            public bool IsUnlocked { get; set; }
            public bool IsLocked { get; set; }
        }
        public class CCU1ConfigParamEx
        {
            public UInt32 CabinBlueBrightness { get; set; }
            public UInt32 CabinWhiteBrightness { get; set; }
        }
        #endregion


        #endregion

        #endregion


        // aggregated internal actions
        #region internal actions
        protected class MainLoop
        {
            readonly EHCopter _copter;
            bool _isRunning;

            /// <summary>
            /// Each Should property adds a fixed interval to its stored time and compares the sum
            /// with now. The fields start at DateTime.MinValue, so every check is due on its first
            /// pass. Because this is a struct, the Update calls must go through the
            /// _intervalManager field itself; calling them on a copy would lose the new time.
            /// </summary>
            protected struct IntervalManager
            {
                public bool ShouldAvatar => _lastTimeAvatar.AddMilliseconds(50) < DateTime.Now;
                public bool ShouldFollow => _lastTimeFollow.AddMilliseconds(600) < DateTime.Now;
                public bool ShouldSetMode => _lastTimeSetMode.AddMilliseconds(50) < DateTime.Now;
                public bool ShouldTakeOff => _lastTimeTakeOff.AddMilliseconds(600) < DateTime.Now;

                public void UpdateLastTimeFollow() => _lastTimeFollow = DateTime.Now;
                public void UpdateLastTimeAvatar() => _lastTimeAvatar = DateTime.Now;
                public void UpdateLastTimeSetMode() => _lastTimeSetMode = DateTime.Now;
                public void UpdateLastTimeTakeOff() => _lastTimeTakeOff = DateTime.Now;
                DateTime _lastTimeAvatar;
                DateTime _lastTimeFollow;
                DateTime _lastTimeSetMode;
                DateTime _lastTimeTakeOff;
            }

            protected IntervalManager _intervalManager;

            /// <summary>
            /// Holds the requested mode in Data. Complete reports whether the copter reached that
            /// mode, and the loop then sets this back to null.
            /// </summary>
            public TaskWithSettableResult<FlightMode, bool> TaskSetMode { get; set; }
            public DateTime EndTimeOfSetMode { get; set; }
            public int MilliSecondsTimeOutOfSetMode { get; set; }


            public MainLoop(EHCopter copter) => _copter = copter;

            public async Task RunAsync(CancellationTokenSource cts)
            {
                try
                {
                    // A second call made while a loop is already running returns at once, without
                    // starting another loop.
                    if (_isRunning) return;
                    _isRunning = true;

                    var watch = Stopwatch.StartNew();
                    watch.ElapsedMilliseconds.ToString();
                    while (_copter._isActive)
                    {
                        if (_copter.IsNewFCS)
                        {
                            await CheckSetModeTaskAsync().ConfigureAwait(false);
                            await CheckAvatarAsync().ConfigureAwait(false);
                            await CheckFollowAsync().ConfigureAwait(false);
                            await CheckTakeOffAsync().ConfigureAwait(false);
                        }

                        // This delay sets the 150 ms tick. Cancelling the token ends the loop
                        // through TaskCanceledException, which is caught below, without waiting
                        // for _isActive to turn false.
                        await Task.Delay(150, cts.Token).ConfigureAwait(false);

                        watch.ElapsedMilliseconds.ToString();
                    }
                    _isRunning = false;
                }
                catch (TaskCanceledException) { _isRunning = false; }
                // Any other failure also clears the flag, so a later call can start the loop again.
                catch (Exception) { _isRunning = false; throw; }
            }

            async Task CheckAvatarAsync()
            {
                // The avatar interval is 50 ms, shorter than the 150 ms tick, so while the desired
                // state counts as avatar a message goes out on every tick.
                if (_copter.DesiredState.IsAvatar() && _intervalManager.ShouldAvatar)
                {
                    await _copter.SendAvatarMessageAsync().ConfigureAwait(false);
                    _intervalManager.UpdateLastTimeAvatar();
                }
            }

            async Task CheckFollowAsync()
            {
                // With a 600 ms interval on a 150 ms tick, a follow message goes out about every
                // fourth or fifth tick.
                if (_copter.DesiredState == CopterState.Following && _intervalManager.ShouldFollow)
                {
                    await _copter.SendFollowMessageAsync().ConfigureAwait(false);
                    _intervalManager.UpdateLastTimeFollow();
                }
            }

            async Task CheckSetModeTaskAsync()
            {
                if (TaskSetMode != null)
                {
                    // The mode match is tested before the deadline, so a mode that has arrived by
                    // the first tick after EndTimeOfSetMode still completes with true.
                    if (_copter.Mode == TaskSetMode.Data)
                    {
                        TaskSetMode.Complete(true);
                        TaskSetMode = null;
                    }
                    else if (EndTimeOfSetMode < DateTime.Now)
                    {
                        TaskSetMode.Complete(false);
                        TaskSetMode = null;
                    }
                    else if (_intervalManager.ShouldSetMode)
                    {
                        await _copter.SendSetModeMessageAsync(TaskSetMode.Data).ConfigureAwait(false);
                        _intervalManager.UpdateLastTimeSetMode();
                    }
                }
            }

            async Task CheckTakeOffAsync()
            {
                // Take-off is resent while it is desired, and stops only once the copter both
                // reports TakingOff and is unlocked. For example, a copter that reports TakingOff
                // but is still locked keeps getting the message every 600 ms.
                if (_copter.DesiredState == CopterState.TakingOff && !(_copter.State == CopterState.TakingOff && _copter.IsUnlocked) && _intervalManager.ShouldTakeOff)
                {
                    await _copter.SendTakeOffMessageAsync().ConfigureAwait(false);
                    _intervalManager.UpdateLastTimeTakeOff();
                }
            }
        }

        #endregion
    }
}
