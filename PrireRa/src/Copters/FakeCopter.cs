/*
 * Simulates a copter entirely in memory, with no real link, for testing and demonstration.
 * ConnectAsync creates one cancellation source and starts two background loops. The location loop
 * runs UpdateAsync about every 100 ms; each pass moves the simulated position, altitude and
 * attitude according to Mode, the stick channels, the stored Goto target or the mission list, and
 * then raises location, attitude and battery events on the UI thread. The heartbeat loop counts
 * beats every 200 ms and, after ten beats, reports a good GPS fix. Command methods such as
 * FlyToCoreAsync, TakeOffAsync, UnlockAsync and WriteMissionListAsync only set fields and
 * channels; the loops read those fields and do the actual work. DisconnectAsync cancels the shared
 * source, which ends both loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PrireRa.Communication;
using PrireRa.Geography;
using PrireRa.Models;

namespace PrireRa.Copters
{
    /// <summary>
    /// A copter whose telemetry is generated locally. Its state lives in base-class properties, and
    /// its two background loops change that state in place. The "Test" methods inject battery
    /// faults and a temporary loss of contact.
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public class FakeCopter : CopterImplSharedPart, IFakeCopter
    {
        /// <summary>
        /// Degrees of latitude per meter. The stick and destination steps multiply meters by this
        /// value to get a latitude span, so a 1 m step north changes Latitude by about 0.000009
        /// degrees.
        /// </summary>
        const double DegreesPerMeterOfLatitude = 8.993216059187306e-06;

        bool _isRunning;
        ILocation _lastCalcSpeedPoint;
        DateTime _lastCalcSpeedTime;

        /// <summary>
        /// The step per update tick at full stick in the faster modes, in the same units as
        /// CalcDistance. The constructor rescales it by the speed scale.
        /// </summary>
        float _scaledFastMaxMoveInInterval = 2.0f;
        /// <summary>
        /// The base step per tick. It is used for Loiter sticks, for climbing and descending, and
        /// for moving toward a destination. With the default scale of 1 and a tick of about 100 ms,
        /// this gives roughly 5 units per second.
        /// </summary>
        float _scaledMaxMoveInInterval = 0.5f;
        /// <summary>
        /// The speed multiplier from the constructor. It only takes effect through the two scaled
        /// step fields derived from it.
        /// </summary>
        float _speedScale = 1.0f;
        /// <summary>
        /// The altitude a plain take-off climbs to. TakeOffAsync overwrites it, and
        /// ReturnToLaunchAltitude reads it.
        /// </summary>
        int _takeOffTargetAltitude;
        /// <summary>
        /// The Goto target. FlyToCoreAsync and the Takeoff and Waypoint mission steps write it, and
        /// the Goto case of UpdateAsync flies toward it.
        /// </summary>
        float _targetAlt;
        double _targetLat;
        double _targetLng;

        public IConnection Connection { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// The return altitude follows the take-off altitude, so a TakeOffAsync call with a new
        /// altitude also changes where Return mode climbs or descends to.
        /// </summary>
        private int ReturnToLaunchAltitude => _takeOffTargetAltitude;

        public void UpdateAvatarSource(IAvatarSource source)
        {
            // The desired state is taken from the source's avatar mode, so every later state
            // comparison follows the newly assigned source.
            AvatarSource = source;
            DesiredState = GetDesiredStateFromAvatarMode(source.AvatarMode);
        }

        public virtual Task ConnectAsync(AdaptationType type = AdaptationType.Default)
        {
            // Marks the copter as connected right away. The heartbeat loop clears
            // IsCheckingConnection after its first beat.
            IsConnected = true;
            _isRunning = true;
            IsCheckingConnection = true;

            // Both loops use this source. Cancelling it, in DisconnectAsync, is the only thing
            // that stops them.
            _ctsFake = new CancellationTokenSource();

            try
            {
                // The loop runs in the background without being awaited, so ConnectAsync returns
                // before any update has happened.
                Task.Run(RecvLocationDataStreamsAsync);
            }
            catch (TaskCanceledException) { }

            try
            {
                // The heartbeat loop runs independently of the location loop and at a different
                // rate, about 200 ms against about 100 ms.
                Task.Run(RecvingHeartbeatAsync);
            }
            catch (TaskCanceledException) { }

            StartWorking();

            return TaskUtils.CompletedTask;
        }

        /// <summary>
        /// An overload without the adaptation argument, delegating with AdaptationType.Default.
        /// </summary>
        public virtual Task ConnectAsync() => ConnectAsync(AdaptationType.Default);

        public virtual Task DisconnectAsync()
        {
            // Clearing _isRunning makes both loops skip their work even before the cancellation
            // reaches their delays.
            IsConnected = false;
            _isRunning = false;
            IsCheckingConnection = false;

            // Cancellation makes the Task.Delay inside each loop throw, which ends the loop. The
            // null check covers a disconnect without any earlier connect.
            _ctsFake?.Cancel();

            StopWorking();

            return TaskUtils.CompletedTask;
        }

        /// <summary>
        /// The main constructor. It sets a fixed starting position, a fresh unique id and the ready
        /// status. It also attaches a property-change handler and derives the per-tick step sizes
        /// from speedScale.
        /// </summary>
        public FakeCopter(int takeOffTargetAltitude = 10, float speedScale = 1.0f, IConnection connection = null)
        {
            // Every instance starts at the same coordinates until SetProperties or flight moves
            // it.
            Latitude = 23.155382266268134;
            Longitude = 113.45038586296141;
            FirmwareVersion = 12552;
            UniqueId = Guid.NewGuid().ToString();
            StatusText = Resources.Events_System_Ready;

            // This handler keeps derived values in step with property changes made from any
            // source, including the loops and SetProperties.
            PropertyChanged += (sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(Altitude):
                        {
                            // The first GPS entry's elevation is kept 20 above the altitude.
                            // Nothing is written when the list is empty or the first entry is
                            // null.
                            if (GPSs.Count >= 1)
                            {
                                GPS gps = GPSs[0];
                                if (gps != null)
                                {
                                    gps.Elevation = Altitude + 20;
                                }
                            }
                        }
                        break;
                    case nameof(Latitude):
                        // While disarmed, every latitude change resets the speed baseline to the
                        // current point and time, so a move on the ground counts for no speed.
                        if (!IsUnlocked)
                        {
                            _lastCalcSpeedPoint = new EHLocation() { Latitude = Latitude, Longitude = Longitude, Altitude = Altitude };
                            _lastCalcSpeedTime = DateTime.Now;
                        }
                        break;
                }
            };

            this._takeOffTargetAltitude = takeOffTargetAltitude;
            this._speedScale = speedScale;

            // Both steps scale linearly. For example, speedScale 1.5 gives 0.75 per tick for
            // normal moves and 3.0 for fast stick moves.
            this._scaledMaxMoveInInterval = 0.5f * this._speedScale;
            this._scaledFastMaxMoveInInterval = 2.0f * this._speedScale;

            // Falls back to EmptyConnection.Instance, so Connection is never null after this
            // constructor.
            Connection = connection ?? EmptyConnection.Instance;

            // The copter starts on the ground. The landing checks and the Auto take-off step later
            // toggle this value.
            OnTheGround = true;
        }

        /// <summary>
        /// This constructor runs none of the setup above. The step fields keep their initializers
        /// of 0.5 and 2.0, Connection stays null, and the Altitude and Latitude handlers are not
        /// attached.
        /// </summary>
        public FakeCopter()
        {
        }

        /// <summary>
        /// Applies only the arguments that are not null, leaving every other property unchanged.
        /// Setting Latitude while disarmed also resets the speed baseline through the change
        /// handler.
        /// </summary>
        public void SetProperties(string id = null, double? latitude = null, double? longitude = null, float? altitude = null, string name = null,
            byte? batteryPer = null, short? heading = null, bool? isConnected = null, float? pitch = null, float? roll = null,
            byte? satCount = null, float? airSpeed = null, double? flightDistance = null, double? flightDistance2D = null, TimeSpan? flightTimeSpan = null, GpsFixType? gpsFixType = null)
        {
            if (id != null) Id = id;
            if (name != null) Name = name;
            if (latitude.HasValue) Latitude = latitude.Value;
            if (longitude.HasValue) Longitude = longitude.Value;
            if (altitude.HasValue) Altitude = altitude.Value;
            if (batteryPer.HasValue) PowerBattery.BatteryPer = batteryPer.Value;
            if (heading.HasValue) Heading = heading.Value;
            if (isConnected.HasValue) IsConnected = isConnected.Value;
            if (pitch.HasValue) Pitch = pitch.Value;
            if (roll.HasValue) Roll = roll.Value;

            // The satellite count and fix type are dropped without notice when there is no GPS
            // entry or the first entry is null.
            if (GPSs.Count >= 1)
            {
                var gps = GPSs[0];
                if (gps != null)
                {
                    if (satCount.HasValue) gps.SatCount = satCount.Value;
                    if (gpsFixType.HasValue) gps.GpsFixType = gpsFixType.Value;
                }
            }

            if (airSpeed.HasValue) AirSpeed = airSpeed.Value;
            if (flightDistance.HasValue) FlightDistance = flightDistance.Value;
            if (flightDistance2D.HasValue) FlightDistance2D = flightDistance2D.Value;
            if (flightTimeSpan.HasValue) FlightTimeSpan = flightTimeSpan.Value;
        }

        public Task RebootAsync(bool bootloaderMode = false) => TaskUtils.CompletedTask;

        public Task GetCopterDataAsync() => TaskUtils.CompletedTask;

        public Task StopAllCopterDataAsync() => TaskUtils.CompletedTask;

        public Task RequestSpecialDataAsync(byte datastreamid, byte rate) => TaskUtils.CompletedTask;

        /// <summary>
        /// Every parameter reads as 0, whatever its name.
        /// </summary>
        public Task<float> GetParamAsync(string paramName, int millisecondsTimeout = -1) => Task.FromResult(0f);

        /// <summary>
        /// Disarms only when armed. Calling it again has no effect.
        /// </summary>
        public Task LockAsync()
        {
            if (IsUnlocked)
            {
                IsUnlocked = false;
                ArmState = ArmStateType.Disarm;
            }

            return TaskUtils.CompletedTask;
        }

        /// <summary>
        /// Only records the target and switches to Goto mode; the location loop then steps toward
        /// the target on each tick. While emergency hover is active, the call is ignored and the
        /// mode is left unchanged.
        /// </summary>
        protected override Task FlyToCoreAsync(double lat, double lng, float alt)
        {
            if (!IsEmergencyHoverActive)
            {
                _targetLat = lat;
                _targetLng = lng;
                _targetAlt = alt;

                Mode = FlightMode.Goto;
            }

            return TaskUtils.CompletedTask;
        }

        public override async Task SetChannelsAsync()
        {
            // Copies each desired channel that has a value. Channels without a desired value keep
            // their current value.
            if (DesiredChannel1.HasValue) Channel1 = DesiredChannel1.Value;
            if (DesiredChannel2.HasValue) Channel2 = DesiredChannel2.Value;
            if (DesiredChannel3.HasValue) Channel3 = DesiredChannel3.Value;
            if (DesiredChannel4.HasValue) Channel4 = DesiredChannel4.Value;
            if (DesiredChannel5.HasValue) Channel5 = DesiredChannel5.Value;
            if (DesiredChannel6.HasValue) Channel6 = DesiredChannel6.Value;
            if (DesiredChannel7.HasValue) Channel7 = DesiredChannel7.Value;
            if (DesiredChannel8.HasValue) Channel8 = DesiredChannel8.Value;
        }

        public override Task SetMobileControlAsync()
        {
            if (DesiredChannel1.HasValue) Channel1 = DesiredChannel1.Value;
            if (DesiredChannel2.HasValue) Channel2 = DesiredChannel2.Value;
            if (DesiredChannel3.HasValue) Channel3 = DesiredChannel3.Value;
            if (DesiredChannel4.HasValue) Channel4 = DesiredChannel4.Value;
            if (DesiredChannel5.HasValue) Channel5 = DesiredChannel5.Value;
            if (DesiredChannel6.HasValue) Channel6 = DesiredChannel6.Value;
            if (DesiredChannel7.HasValue) Channel7 = DesiredChannel7.Value;
            if (DesiredChannel8.HasValue) Channel8 = DesiredChannel8.Value;

            // The yaw is normalized and then mapped into the signed range. For example, a
            // normalized 270 gives Yaw -90 and Heading 270.
            if (DesiredYaw.HasValue)
            {
                var yaw = DesiredYaw.Value.NormalizeDirection();
                Yaw = yaw < 180 ? yaw : yaw - 360;
                Heading = (short)yaw;
            }

            return TaskUtils.CompletedTask;
        }

        public virtual Task SetParamAsync(string paramName, float value, int millisecondsTimeout = -1) => TaskUtils.CompletedTask;

        public Task StartPairingAsync()
        {
            // Pairing succeeds at once, with both numeric fields set to 0.
            this.RaisePairingCompleted(new PairingCompletedEventArgs(true, 0, 0));
            return TaskUtils.CompletedTask;
        }

        public Task StopPairingAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// Sets the take-off state and a throttle value, then polls every 100 ms until Altitude
        /// reaches the target. The climb itself comes from the location loop. Returns false if
        /// LandAsync cancels the wait.
        /// </summary>
        public async Task<bool> TakeOffAsync(float alt = 10.0f)
        {
            State = DesiredState = CopterState.TakeOff;

            // The altitude is truncated to an integer, so 10.7 becomes 10. Because this field also
            // drives ReturnToLaunchAltitude, the return altitude changes too.
            _takeOffTargetAltitude = (int)alt;

            // LandAsync cancels this source, which makes the polling delay throw and turns the
            // result into false.
            _ctsTakeOff = new CancellationTokenSource();

            Channel3 = 1550;

            try
            {
                await Task.Run(async () =>
                {
                    while (Altitude < _takeOffTargetAltitude)
                    {
                        await Task.Delay(100, _ctsTakeOff.Token);
                    }

                    // Throttle goes back to 1500 once the target is reached, so the stick no
                    // longer adds climb.
                    Channel3 = 1500;
                });

                _isAutoTakeOff = false;

                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Switches to Auto and enables mission execution. If missions exist, UpdateAsync runs them
        /// from CurrentMissionSeq; otherwise it climbs to the take-off altitude and then switches
        /// to Loiter.
        /// </summary>
        public override Task AutoAsync()
        {
            State = CopterState.Flying;
            Mode = FlightMode.Auto;

            _isAutoTakeOff = true;
            _isAutoTakenOffDone = false;

            return TaskUtils.CompletedTask;
        }

        public async Task UnlockAsync()
        {
            if (!IsUnlocked)
            {
                // Arming first sends channels 1, 2 and 4 at trim and channel 3 at minimum, then
                // requests Hover.
                DesiredState = CopterState.Unlocked;

                await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelMinValue, ChannelTrimValue).ConfigureAwait(false);

                // IsUnlocked becomes true only when the mode change reports success. ArmState is
                // set to Armed in either case.
                if (await SetModeAsync(FlightMode.Hover).ConfigureAwait(false))
                {
                    IsUnlocked = true;
                }

                ArmState = ArmStateType.Armed;
            };
        }

        /// <summary>
        /// 降落
        /// </summary>
        /// <returns></returns>
        public override async Task LandAsync()
        {
            // Cancels any pending TakeOffAsync wait, so that call returns false. Clearing the auto
            // flag lets the landing check in UpdateAsync disarm at ground level.
            _ctsTakeOff?.Cancel();
            _isAutoTakeOff = false;

            await base.LandAsync();
        }

        public override async Task StartEmergencyHoverAsync()
        {
            // Clearing the auto flag stops Auto mission steps from starting on later ticks and
            // lets the landing check apply.
            _isAutoTakeOff = false;
            await base.StartEmergencyHoverAsync();
        }

        /// <summary>
        /// The mode changes at once and always reports success; the timeout is not used.
        /// </summary>
        internal override Task<bool> SetModeCoreAsync(FlightMode mode, int millisecondsTimeout = 2000)
        {
            Mode = mode;

            return Task.FromResult(true);
        }

        protected override void UpdateFlightDataIfNeeded()
        {
            // The distances from the take-off point are updated only after a take-off point
            // exists.
            if (!LocationExtensions.IsNullOrEmpty(TakeOffPoint))
            {
                FlightDistance = this.CalcDistance(TakeOffPoint);
                FlightDistance2D = this.CalcDistance2D(TakeOffPoint);
            }

            // Speed is estimated only while flight time is positive. The first call only records a
            // baseline. Later calls compute a speed once the copter has moved at least 3 m or at
            // least 3 s have passed, and then reset the baseline.
            if (FlightTimeSpan.TotalSeconds > 0)
            {
                if (LocationExtensions.IsNullOrEmpty(_lastCalcSpeedPoint))
                {
                    if (!LocationExtensions.IsNullOrEmpty(this))
                    {
                        _lastCalcSpeedPoint = new EHLocation(this);
                        _lastCalcSpeedTime = DateTime.Now;
                    }
                }
                else
                {
                    var dis = this.CalcDistance(_lastCalcSpeedPoint);
                    var time = DateTime.Now - _lastCalcSpeedTime;

                    if (dis >= 3 || time.TotalSeconds >= 3)
                    {
                        // For example, 6 m over 3 s gives 2. A result of 100 or more is discarded
                        // and AirSpeed keeps its old value, but GroundSpeed is still copied and
                        // the baseline is still reset.
                        var speed = dis / time.TotalSeconds;
                        if (speed < 100)
                        {
                            AirSpeed = (float)speed;
                        }
                        GroundSpeed = AirSpeed;

                        _lastCalcSpeedPoint = new EHLocation(this);
                        _lastCalcSpeedTime = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Snaps straight to the point and levels the attitude. It is used when the remaining
        /// distance is smaller than one step.
        /// </summary>
        void MoveToPointImmediately(double lat, double lng, float alt)
        {
            Latitude = lat;
            Longitude = lng;
            Altitude = alt;

            Roll = 0;
            Pitch = 0;
        }

        bool ReachedDestination(double destLat, double destLng, float destAlt)
        {
            var dis = this.CalcDistance(destLat, destLng, destAlt);

            // A point counts as reached within 0.1 in three-dimensional distance. Only the return
            // logic uses this check.
            return dis < 0.1;
        }

        /// <summary>
        /// One simulation tick. When armed, it either starts the delayed disarm check or advances
        /// the current mode, then refreshes the distance and speed data. In every case it posts the
        /// change events to the UI thread. Some Auto mission steps loop inside this call, so later
        /// ticks wait until those steps finish.
        /// </summary>
        async Task UpdateAsync(CancellationTokenSource cts)
        {
            if (IsUnlocked)
            {
                //checking for landing
                int MIN_HOVER_CHANNEL = ChannelMinValue + 370;
                // The copter is treated as landed when it is at or below zero altitude, in Land
                // mode or with throttle below the lower dead-band edge, and not in an auto
                // take-off. The edge is the same minimum-plus-370 limit used by
                // UpdateWithChannels.
                if ((Mode == FlightMode.Land || Channel3 < MIN_HOVER_CHANNEL) && Altitude <= 0.0f && !_isAutoTakeOff)
                {
                    // A task started without awaiting disarms only after the landing condition has
                    // held for 200 checks of 20 ms, about 4 s. While the condition holds, each
                    // later tick starts another such task.
                    Task.Run(async () =>
                    {
                        const int MAX_LOOPCOUNT = 10 * 20;

                        for (int i = 0; i < MAX_LOOPCOUNT; i++)
                        {
                            await Task.Delay(20, cts.Token).ConfigureAwait(false);

                            // Raising the throttle, leaving Land mode, disarming elsewhere or
                            // starting an auto take-off cancels the pending disarm.
                            if ((Mode != FlightMode.Land && Channel3 >= MIN_HOVER_CHANNEL) || !IsUnlocked || _isAutoTakeOff)
                            {
                                return;
                            }
                        }

                        // Altitude is checked again because a climb during the wait would leave
                        // the copter armed.
                        if (Altitude <= 0.0f)
                        {
                            IsUnlocked = false;

                            OnTheGround = true;
                        }

                        GroundSpeed = 0;
                    });
                }
                else
                {
                    switch (Mode)
                    {
                        case FlightMode.Auto:
                            {
                                // Mission steps run only while an auto take-off is active and the
                                // sequence index is inside the list. Otherwise the plain climb in
                                // the else branch below runs instead.
                                if (_missions != null && CurrentMissionSeq < _missions.Count && _isAutoTakeOff)
                                {
                                    var mission = _missions[CurrentMissionSeq];
                                    switch (mission.Command)
                                    {
                                        // A Waypoint item at index 0 is skipped, so the mission
                                        // effectively starts at index 1.
                                        case FlightCommand.Waypoint
                                        when CurrentMissionSeq == 0:
                                            CurrentMissionSeq++;
                                            break;
                                        case FlightCommand.Takeoff:
                                            {
                                                // The copter climbs one base step every 100 ms
                                                // inside this tick until it reaches the item's
                                                // altitude. It leaves at once if Mode stops being
                                                // Auto.
                                                while (Altitude < mission.Altitude)
                                                {
                                                    Altitude += _scaledMaxMoveInInterval;

                                                    await Task.Delay(100, cts.Token).ConfigureAwait(false);

                                                    if (Mode != FlightMode.Auto)
                                                        return;
                                                }

                                                OnTheGround = false;
                                                // The point where the climb ends becomes the
                                                // take-off point that ReturnToLaunch, Return mode
                                                // and the flight distances use.
                                                TakeOffPoint = new EHLocation(Latitude, Longitude, Altitude);
                                                _targetAlt = Altitude;

                                                Channel3 = ChannelTrimValue;

                                                // At the last item the index is not advanced, so a
                                                // Takeoff item at the end of the list runs again on
                                                // the next tick.
                                                if (CurrentMissionSeq + 1 < _missions.Count)
                                                {
                                                    CurrentMissionSeq++;
                                                }

                                                DesiredChannel3 = ChannelTrimValue;
                                                _isAutoTakenOffDone = true;
                                            }
                                            break;
                                        case FlightCommand.Waypoint
                                        when (CurrentMissionSeq != 0):
                                            {
                                                // Centring throttle makes UpdateWithChannels leave
                                                // altitude alone, so only UpdateWithDestination
                                                // changes height on the way to the waypoint.
                                                Channel3 = (ushort)((ChannelMaxValue + ChannelMinValue) / 2);

                                                // A simulated loss of contact stops the approach and
                                                // ends this step without advancing the index.
                                                while (!_isEnabledTestingLosedContactAndRecovered)
                                                {
                                                    _targetAlt = mission.Altitude;
                                                    _targetLat = mission.Latitude;
                                                    _targetLng = mission.Longitude;

                                                    UpdateWithChannels();
                                                    UpdateWithDestination(_targetLat, _targetLng, _targetAlt);
                                                    UpdateHeading();

                                                    var distance = new EHLocation(mission.Latitude, mission.Longitude, 0f).CalcDistance2D(Latitude, Longitude);
                                                    // A waypoint is reached within 1.5 m horizontally.
                                                    // The last one switches to Loiter instead of
                                                    // advancing the index.
                                                    if (distance < 1.5) //当飞机与航点位置的距离小于1.5米时，视为飞行已拟合航点
                                                    {
                                                        if (CurrentMissionSeq + 1 < _missions.Count)
                                                        {
                                                            CurrentMissionSeq++;
                                                        }
                                                        else
                                                        {
                                                            Mode = FlightMode.Loiter;
                                                        }

                                                        break;
                                                    }

                                                    await Task.Delay(100, cts.Token).ConfigureAwait(false);

                                                    if (Mode != FlightMode.Auto)
                                                        return;
                                                };
                                            }
                                            break;

                                        case FlightCommand.ReturnToLaunch:
                                            {
                                                while (true)
                                                {
                                                    // Three phases. Below the return altitude, the
                                                    // copter climbs in place. Above it, the copter flies
                                                    // to the take-off point at its current height.
                                                    // Otherwise, it flies to the take-off point at the
                                                    // return altitude. Yaw and attitude are left
                                                    // untouched, and this step relies on TakeOffPoint
                                                    // having been set by a Takeoff item.
                                                    if (Altitude < ReturnToLaunchAltitude && !ReachedDestination(Latitude, Longitude, ReturnToLaunchAltitude))
                                                    {
                                                        UpdateWithDestination(Latitude, Longitude, ReturnToLaunchAltitude, true);
                                                    }
                                                    else if (Altitude > ReturnToLaunchAltitude && !ReachedDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, Altitude))
                                                    {
                                                        UpdateWithDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, Altitude, true);
                                                    }
                                                    else
                                                    {
                                                        UpdateWithDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, ReturnToLaunchAltitude, true);
                                                    }

                                                    var distance = this.CalcDistance2D(TakeOffPoint.Latitude, TakeOffPoint.Longitude);
                                                    if (distance < 1.5) //当飞机与航点位置的距离小于1.5米时，视为飞行已拟合航点
                                                    {
                                                        CurrentMissionSeq++;
                                                        break;
                                                    }

                                                    // Return steps come every 500 ms instead of 100 ms,
                                                    // so this leg moves at about a fifth of the usual
                                                    // speed.
                                                    await Task.Delay(500, cts.Token).ConfigureAwait(false);

                                                    if (Mode != FlightMode.Auto)
                                                        return;
                                                };
                                            }
                                            break;

                                        case FlightCommand.Land:
                                            {
                                                // Clearing the auto flag ends mission execution
                                                // after this step. Later ticks take the non-mission
                                                // branches.
                                                _isAutoTakeOff = false;

                                                while (!_isEnabledTestingLosedContactAndRecovered)
                                                {
                                                    UpdateWithChannels();
                                                    if (Altitude > 0.0f)
                                                    {
                                                        // The copter descends one base step at a time and
                                                        // lands exactly at 0 without going below it.
                                                        if (Altitude > _scaledMaxMoveInInterval)
                                                            Altitude -= _scaledMaxMoveInInterval;
                                                        else
                                                            Altitude = 0;

                                                        Roll = 0;
                                                        Pitch = 0;

                                                        await Task.Delay(100, cts.Token).ConfigureAwait(false);

                                                        if (Mode != FlightMode.Auto)
                                                            return;
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }

                                                // After touchdown it waits 4 s before disarming.
                                                // Resetting the index to 1 makes a later Auto run
                                                // start after the first item.
                                                await Task.Delay(4000, cts.Token).ConfigureAwait(false);
                                                IsUnlocked = false;

                                                OnTheGround = true;
                                                GroundSpeed = 0;

                                                CurrentMissionSeq = 1;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Without a runnable mission, Auto only climbs one step per
                                    // tick to the take-off altitude and then switches to Loiter.
                                    if (Altitude < _takeOffTargetAltitude)
                                    {
                                        IsTakingOff = true;
                                        Altitude += _scaledMaxMoveInInterval;
                                    }
                                    else
                                    {
                                        Mode = FlightMode.Loiter;
                                        IsTakingOff = false;
                                        OnTheGround = false;
                                    }
                                }
                            }
                            break;

                        case FlightMode.Circle:
                            {
                                // Each tick, the center is placed 10 m ahead along Yaw, and the
                                // copter is moved to the point on that circle rotated 3.6 degrees.
                                // Yaw advances by the same 3.6 degrees, so 100 ticks make a full
                                // circle.
                                const int radius = 10;

                                var center = this.CalcLatLngSomeMetersAway2D(Yaw, radius);
                                var next = center.CalcLatLngSomeMetersAway2D(Yaw + 180f + 3.6f, radius);

                                Latitude = next.Latitude;
                                Longitude = next.Longitude;

                                var yaw = (Yaw + 3.6f).NormalizeDirection();
                                Yaw = yaw < 180 ? yaw : yaw - 360;
                                Heading = (short)yaw;
                            }
                            break;

                        case FlightMode.Goto:
                            {
                                // Stick input is applied first, then a step toward the target,
                                // then a stick yaw change, so the sticks add to the Goto movement.
                                UpdateWithChannels();
                                UpdateWithDestination(_targetLat, _targetLng, _targetAlt);
                                UpdateHeading();
                            }
                            break;

                        case FlightMode.Manual:
                        case FlightMode.Hover:
                        case FlightMode.Loiter:
                            {
                                // In these modes, only the sticks move the copter.
                                UpdateWithChannels();

                                UpdateHeading();
                            }
                            break;

                        case FlightMode.Return:
                            {
                                // This uses the same three phases as the mission return, without
                                // avoiding yaw updates. While TakeOffPoint is null, only the
                                // climb-in-place phase can run.
                                if (Altitude < ReturnToLaunchAltitude && !ReachedDestination(Latitude, Longitude, ReturnToLaunchAltitude))
                                {
                                    UpdateWithDestination(Latitude, Longitude, ReturnToLaunchAltitude);
                                }
                                else if (Altitude > ReturnToLaunchAltitude && TakeOffPoint != null && !ReachedDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, Altitude))
                                {
                                    UpdateWithDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, Altitude);
                                }
                                else if (TakeOffPoint != null)
                                {
                                    UpdateWithDestination(TakeOffPoint.Latitude, TakeOffPoint.Longitude, ReturnToLaunchAltitude);
                                }
                            }
                            break;

                        case FlightMode.Land:
                            {
                                UpdateWithChannels();

                                // The copter descends one base step per tick. Disarming is left to
                                // the landing check at the top of a later tick, once Altitude
                                // reaches 0.
                                if (Altitude > 0.0f)
                                {
                                    if (Altitude > _scaledMaxMoveInInterval)
                                        Altitude -= _scaledMaxMoveInInterval;
                                    else
                                        Altitude = 0;

                                    Roll = 0;
                                    Pitch = 0;
                                }
                            }
                            break;
                    }

                    // Distance and speed are refreshed only after a movement branch, not on a tick
                    // that takes the landing-check path.
                    UpdateFlightDataIfNeeded();
                }
            }
            else
            {
                // A disarmed copter reports zero air speed, but its position events are still
                // raised below.
                AirSpeed = 0;
            }

            // The events are raised on every tick, whether armed or not. The battery check
            // therefore repeats its error event on each tick while any fault flag is set.
            PostToUIThread(() =>
            {
                RaiseLocationChangedIfNeeded();
                RaiseAltitudeChangedIfNeeded();

                this.RaiseDataStreamReceived(PDataStreamType.GPS_RAW_INT);

                RaiseAttitudeChanged();
                RaiseBatteryErrorIfNeeded();
            }, true);
        }

        /// <summary>
        /// 摇杆操控
        /// </summary>
        void UpdateWithChannels()
        {
            // The middle band of each channel, 370 in from either end, is a dead band. Beyond it,
            // the offset divided by 370 scales the step, so a channel at its end gives one full
            // step per tick.
            int maxValue = ChannelMaxValue - 370;
            int minValue = ChannelMinValue + 370;

            // Loiter uses the base step, and every other mode uses the fast step.
            float max = Mode == FlightMode.Loiter ? _scaledMaxMoveInInterval : _scaledFastMaxMoveInInterval;
            {
                int ch3 = Channel3 > maxValue ? Channel3 - maxValue : Channel3 < minValue ? Channel3 - minValue : 0;
                // Because && binds tighter than ||, this runs whenever Channel3 is off its exact
                // centre. Inside the dead band ch3 is 0, so the change is zero. Altitude is
                // clamped at 0.
                if (ch3 != 0 && !_isAutoTakeOff || Channel3 != (ChannelMaxValue + ChannelMinValue) / 2)
                {
                    Altitude = Math.Max(0, Altitude + max * ch3 / 370.0f);
                }
            }

            var rad = GeographyUtils.DegToRad(Yaw);

            // A per-meter factor for longitude at the current latitude, because a degree of
            // longitude covers fewer meters away from the equator.
            var scaledBy1degInMeters = GeographyUtils.CalcMetersToLngSpan(Latitude);
            {
                int ch1 = Channel1 > maxValue ? Channel1 - maxValue : Channel1 < minValue ? Channel1 - minValue : 0;
                var scaled = max * ch1 / 370.0f;
                if (ch1 != 0)
                {
                    // The roll stick moves the copter sideways relative to Yaw, so sine drives
                    // latitude and cosine drives longitude. Full deflection gives 45 degrees of
                    // roll.
                    double latSpan = scaled * Math.Sin(rad) * DegreesPerMeterOfLatitude;
                    double lngSpan = scaled * Math.Cos(rad) * scaledBy1degInMeters;

                    Latitude -= latSpan;
                    Longitude += lngSpan;

                    Roll = 45.0f * ch1 / 370.0f;
                }
                else
                {
                    Roll = 0;
                }
            }

            {
                int ch2 = Channel2 > maxValue ? Channel2 - maxValue : Channel2 < minValue ? Channel2 - minValue : 0;
                var scaled = max * ch2 / 370.0f;
                if (ch2 != 0)
                {
                    // The pitch stick moves the copter along Yaw. A positive offset lowers
                    // latitude when Yaw is 0, and full deflection gives 45 degrees of pitch.
                    double latSpan = scaled * Math.Cos(rad) * DegreesPerMeterOfLatitude;
                    double lngSpan = scaled * Math.Sin(rad) * scaledBy1degInMeters;

                    Latitude -= latSpan;
                    Longitude -= lngSpan;

                    Pitch = 45.0f * ch2 / 370.0f;
                }
                else
                {
                    Pitch = 0;
                }
            }
        }

        /// <summary>
        /// A convenience overload that unpacks a location and updates yaw normally.
        /// </summary>
        void UpdateWithDestination(ILocation loc) => UpdateWithDestination(loc.Latitude, loc.Longitude, loc.Altitude);

        /// <summary>
        /// Moves one base step along the straight 3D line to the target, or snaps there if the
        /// target is closer than a step. When avoidYawUdpated is true, yaw, roll and pitch are left
        /// as they are.
        /// </summary>
        void UpdateWithDestination(double lat, double lng, float alt, bool avoidYawUdpated = false)
        {
            var distance = this.CalcDistance(lat, lng, alt);

            if (distance < _scaledMaxMoveInInterval)
            {
                MoveToPointImmediately(lat, lng, alt);
                return;
            }

            var timeInMills = _scaledMaxMoveInInterval;
            // The step is split by the share of height in the distance. For example, step 0.5,
            // distance 10 and a height difference of 6 give a vertical move of 0.3 and a
            // horizontal move of 0.4.
            var offsetAlt = (float)(timeInMills * (alt - Altitude) / distance);
            Altitude += offsetAlt;

            // The direction is in radians. Cosine drives latitude and sine drives longitude, so 0
            // points north.
            var targetDirection = this.CalcDirection2D(lat, lng);
            if (!avoidYawUdpated)
            {
                // Outside Return mode, the copter turns to face the target and keeps a fixed
                // forward pitch.
                if (Mode != FlightMode.Return)
                {
                    var yaw = (float)GeographyUtils.RadToDeg(targetDirection).NormalizeDirection();
                    Yaw = yaw < 180 ? yaw : yaw - 360;
                    Heading = (short)yaw;

                    Roll = 0;
                    Pitch = -5.05618f;
                }
                else
                {
                    // In Return mode the heading is kept, and the tilt shows where the target
                    // lies. A target straight ahead gives roll 0 and pitch -45, and one to the
                    // right gives roll 45.
                    var diff = targetDirection - GeographyUtils.DegToRad(Heading);

                    Roll = 45.0f * (float)Math.Sin(diff);
                    Pitch = -45.0f * (float)Math.Cos(diff);
                }
            }

            var travelXY = Math.Sqrt(timeInMills * timeInMills - offsetAlt * offsetAlt);
            {
                // If the vertical share exceeds the step, the square root is NaN, and the copter
                // snaps to the target instead of moving a partial step.
                if (double.IsNaN(travelXY))
                {
                    MoveToPointImmediately(lat, lng, alt);
                    return;
                }

                var scaledBy1degInMeters = GeographyUtils.CalcMetersToLngSpan(Latitude);
                {
                    double latSpan = travelXY * Math.Cos(targetDirection) * DegreesPerMeterOfLatitude;
                    double lngSpan = travelXY * Math.Sin(targetDirection) * scaledBy1degInMeters;

                    Longitude += lngSpan;
                    Latitude += latSpan;
                }
            }
        }

        void UpdateHeading()
        {
            // There is no dead band here. Any offset of channel 4 from centre turns the copter by
            // offset/30 degrees per tick, so an offset of 60 turns it 2 degrees per tick.
            int ch4 = Channel4 - (ChannelMinValue + ChannelMaxValue) / 2;
            if (ch4 != 0)
            {
                var value = ch4 / (60.0 / 2);
                var yaw = (value + Heading).NormalizeDirection();

                Yaw = yaw < 180 ? (float)yaw : (float)(yaw - 360);
                Heading = (short)yaw;
            }
        }

        /// <summary>
        /// Created by ConnectAsync and cancelled by DisconnectAsync. Both loops and their delays
        /// share it.
        /// </summary>
        private CancellationTokenSource _ctsFake;
        private CancellationTokenSource _ctsTakeOff;
        /// <summary>
        /// Gates mission execution in Auto. It also blocks the landing checks while an auto
        /// take-off is in progress.
        /// </summary>
        private bool _isAutoTakeOff;
        private bool _isAutoTakenOffDone;
        /// <summary>
        /// Reset when a loss-of-contact test starts, and set when contact counts as recovered. The
        /// test's background task waits on it.
        /// </summary>
        private readonly ManualResetEventSlim _signalHeartBeatRecovered = new ManualResetEventSlim(false);
        /// <summary>
        /// While true, the location loop skips its ticks and the Waypoint and Land mission loops
        /// stop.
        /// </summary>
        private bool _isEnabledTestingLosedContactAndRecovered = false;
        /// <summary>
        /// Passed straight to Task.Delay, so it holds milliseconds.
        /// </summary>
        private int _blockHeartbeatSeconds;
        private CancellationTokenSource _ctsCancelBlockHeartbeat;
        /// <summary>
        /// The mission list. WriteMissionListAsync replaces its contents, and ReadMissionListAsync
        /// returns this same list.
        /// </summary>
        private List<IMission> _missions = new List<IMission>();

        public override Task SetChannelsAsyncInner(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null, ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null, ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null)
        {
            // Sending raw channels does nothing here. Channel values change only through
            // SetChannelsAsync, SetMobileControlAsync and the simulation itself.
            return Task.WhenAll();
        }

        #region 不需要实现的方法，保持空
        //调试模式信息
        public Task SendFileInfoAsync(float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float fileCRCLow, float fileCRCHigh) => TaskUtils.CompletedTask;
        public Task SendFileTransModeAsync(float filetransmode) => TaskUtils.CompletedTask;
        public Task SendSocketInfoAsync(ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result) => TaskUtils.CompletedTask;
        public Task CheckSocketInfoAsync() => TaskUtils.CompletedTask;
        public Task SendEncapsulatedDataAsync(ushort seqnr, byte[] data) => TaskUtils.CompletedTask;

        public Task GetSeatsInfoAsync() => TaskUtils.CompletedTask;
        public Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2, byte[] data = null) => TaskUtils.CompletedTask;

        /// <summary>
        /// Always returns an empty array, whatever command is given.
        /// </summary>
        public Task<byte[]> GetCANDataAsync(byte cmd, byte[] data, int dataLen, int millisecondsTimeout = 10000)
            => Task.FromResult(new byte[0]);

        #endregion
        public Task InterruptLowPowerReturn() => TaskUtils.CompletedTask;

        public Task RecoverLowPowerReturn() => TaskUtils.CompletedTask;

        /// <summary>
        /// The single mission is not stored. Only WriteMissionListAsync changes _missions.
        /// </summary>
        public Task WriteMissionAsync(IMission mission)
        {
            return Task.FromResult(MissionReadWriteResult.CreateSucceededResult());
        }
        /// <summary>
        /// The camera command always reports failure.
        /// </summary>
        public Task<DoCameraCommandResult> DoNewCameraCommandAsync(byte seq, NewCameraCommand command, byte uvCode = 0)
            => Task.FromResult(DoCameraCommandResult.Failed);

        public void StartCalibratingCompass()
        {
            throw new NotSupportedException();
        }

        public void StopCalibratingCompass()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Neither event is raised anywhere in this class.
        /// </summary>
        public event EventHandler<CalibratingCompassEventArgs> CalibratingCompass;
        public event EventHandler GotLogData;

        /// <summary>
        /// Because the method is async, the NotSupportedException reaches the caller through the
        /// returned task, not at the call.
        /// </summary>
        public async Task<List<LogFileListItem>> GetLogFileList(CancellationTokenSource cts, Action<LogFileListItem> gotItemCallback = null)
        {
            throw new NotSupportedException();
        }

        public async Task<string> GetLogFile(LogFileListItem logItem, string savePath, CancellationTokenSource cts = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These test hooks only set battery or BMS values. The next UpdateAsync tick's
        /// RaiseBatteryErrorIfNeeded turns any set fault into an event.
        /// </summary>
        public void TestBatteryPer(byte value) => this.PowerBattery.BatteryPer = value;

        /// <summary>
        /// This flag is an alarm level, not a bool: true maps to Fatal and false to Normal.
        /// </summary>
        public void TestIsBatteryCommunicationFailure(bool value) => this.BMS.ErrorsInfo.IsBatteryCommunicationFailure = value ? BMSAlarmLevelType.Fatal : BMSAlarmLevelType.Normal;

        public void TestIsBatteryDischargeCurrentOverload(bool value) => BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload = value;

        public void TestIsBatteryLow(bool value) => BMS.ErrorsInfo.IsBatteryLow = value;

        public void TestIsBatterySingleVoltageLow(bool value) => BMS.ErrorsInfo.IsBatterySingleVoltageLow = value;

        public void TestIsBatteryTemperatureHigh(bool value) => BMS.ErrorsInfo.IsBatteryTemperatureHigh = value;

        public void TestIsBatteryTemperatureLow(bool value) => BMS.ErrorsInfo.IsBatteryTemperatureLow = value;

        public void TestIsBatteryTemperatureWarning(bool value) => BMS.ErrorsInfo.IsBatteryTemperatureWarning = value;

        public void TestIsBatteryVoltageDifferenceTooLarge(bool value) => BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge = value;

        public void TestIsBatteryVoltageLow(bool value) => BMS.ErrorsInfo.IsBatteryVoltageLow = value;

        /// <summary>
        /// Starts a simulated loss of contact lasting timeout milliseconds. Calling it again while
        /// a test is active does nothing. On recovery, the copter switches to Return unless its
        /// state is Unlocked or Landing.
        /// </summary>
        public void TestForLosedContactAndRecovered(int timeout = 10 * 1000)
        {
            if (!this._isEnabledTestingLosedContactAndRecovered)
            {
                this._ctsCancelBlockHeartbeat = new CancellationTokenSource();
                this._blockHeartbeatSeconds = timeout;
                this._isEnabledTestingLosedContactAndRecovered = true;

                Task.Run(() =>
                {
                    // The signal is reset inside the background task, and that task then blocks a
                    // thread-pool thread until the heartbeat loop or TestForRecoveredContactAtOnce
                    // sets it.
                    this._signalHeartBeatRecovered.Reset();
                    this._signalHeartBeatRecovered.Wait();

                    if (this.State != CopterState.Unlocked && this.State != CopterState.Landing)
                    {
                        this.Mode = FlightMode.Return;
                        this.State = CopterState.Return;
                    }
                });
            }
        }

        /// <summary>
        /// Ends the test at once: it clears the flag, releases the waiting task, and cancels the
        /// heartbeat block delay.
        /// </summary>
        public void TestForRecoveredContactAtOnce()
        {
            this._isEnabledTestingLosedContactAndRecovered = false;

            this._signalHeartBeatRecovered.Set();

            this._ctsCancelBlockHeartbeat?.Cancel();
        }

        /// <summary>
        /// Called from the heartbeat loop. During a loss-of-contact test, it holds the loop for the
        /// configured time, so no beats are counted, and then it signals recovery and clears the
        /// test flag.
        /// </summary>
        private async Task BlockHeartbeat(CancellationTokenSource cts)
        {
            if (this._isEnabledTestingLosedContactAndRecovered)
            {
                if (this._ctsCancelBlockHeartbeat != null)
                {
                    try
                    {
                        // Cancelling _ctsFake, or the block itself (TestForRecoveredContactAtOnce),
                        // ends the wait early, and contact then counts as recovered.
                        await Task.Delay(this._blockHeartbeatSeconds, CancellationTokenSource.CreateLinkedTokenSource(cts.Token, this._ctsCancelBlockHeartbeat.Token).Token).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException) { }
                }
                else
                    await Task.Delay(this._blockHeartbeatSeconds).ConfigureAwait(false);

                // Recovery is signalled after the delay ends in any way, whether by timeout, by
                // the block's own cancellation or by _ctsFake.
                this._signalHeartBeatRecovered.Set();
                this._isEnabledTestingLosedContactAndRecovered = false;
            }
        }

        /// <summary>
        /// Raises one event carrying the whole error set if any flag is abnormal. It is checked on
        /// every tick, so a fault that stays set is reported repeatedly.
        /// </summary>
        private void RaiseBatteryErrorIfNeeded()
        {
            if (BMS.ErrorsInfo.IsBatteryCommunicationFailure != BMSAlarmLevelType.Normal ||
          BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload ||
          BMS.ErrorsInfo.IsBatteryLow ||
          BMS.ErrorsInfo.IsBatterySingleVoltageLow ||
          BMS.ErrorsInfo.IsBatteryTemperatureHigh ||
          BMS.ErrorsInfo.IsBatteryTemperatureLow ||
          BMS.ErrorsInfo.IsBatteryTemperatureWarning ||
          BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge ||
          BMS.ErrorsInfo.IsBatteryVoltageLow)
            {
                this.RaiseBatteryErrorOccurred(this.BMS.ErrorsInfo);
            }
        }

        // 任务算法
        public Task<MissionReadWriteResult> ReadMissionListAsync(int? millisecondsTimeout = null) => Task.FromResult(MissionReadWriteResult.CreateSucceededReadingResult(_missions));

        /// <summary>
        /// Replaces the list and restarts at index 0. Each incoming item's Sequence is overwritten
        /// with its position, so the items passed in are changed, and a caller's sequence numbers
        /// are not kept.
        /// </summary>
        public Task<MissionReadWriteResult> WriteMissionListAsync(IList<IMission> missions, int? millisecondsTimeout = null)
        {
            CurrentMissionSeq = 0;
            this._missions.Clear();
            ushort index = 0;
            foreach (var m in missions)
            {
                m.Sequence = index++;
                this._missions.Add(m);
            }
            return Task.FromResult(MissionReadWriteResult.CreateSucceededResult());
        }

        /// <summary>
        /// Every 200 ms while running, it counts a heartbeat and raises the event on the UI thread.
        /// From the tenth beat, about 2 s in, it reports a 3D fix, 16 satellites and take-off
        /// readiness.
        /// </summary>
        async Task RecvingHeartbeatAsync()
        {
            while (true)
            {
                if (this._isRunning)
                {
                    await BlockHeartbeat(this._ctsFake);

                    var newHb = HeartbeatCount + 1;
                    HeartbeatCount = newHb;

                    IsCheckingConnection = false;

                    if (HeartbeatCount >= 10)
                    {
                        if (GPSs.Count >= 1)
                        {
                            var gps = GPSs[0];
                            if (gps != null)
                            {
                                gps.GpsFixType = GpsFixType.Fix3D;
                                gps.GpsHdop = 1.0f;
                                gps.SatCount = 16;
                            }
                        }

                        CanTakeOff = true;
                        IsGpsAccurate = true;
                        HasSwitchedToGpsMode = true;
                    }

                    PostToUIThread(() =>
                    {
                        RaiseHeartbeatReceived(new HeartbeatReceivedEventArgs(HeartbeatCount));
                    }, true);
                }

                // This delay still runs when _isRunning is false, so the loop keeps polling until
                // _ctsFake is cancelled and the delay throws.
                await Task.Delay(200, this._ctsFake.Token).ConfigureAwait(false);
            }
        }

        //模拟飞行模式变化
        async Task RecvLocationDataStreamsAsync()
        {
            // Runs one UpdateAsync tick about every 100 ms while running and not in a
            // loss-of-contact test. Any exception from a tick is swallowed, so the next tick still
            // runs. Only cancellation of the delay below ends the loop.
            while (true)
            {
                if (this._isRunning && !this._isEnabledTestingLosedContactAndRecovered)
                {
                    try
                    {
                        await UpdateAsync(this._ctsFake).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }
                }

                await Task.Delay(100, this._ctsFake.Token).ConfigureAwait(false);
            }
        }
    }
}
