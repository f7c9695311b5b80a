/*
 * Raises the copter's events, resets connection and flight state when IsConnected or IsUnlocked
 * change, maps flight modes between FlightMode and the fixed-wing, helicopter and raw numeric
 * forms, and unpacks motor speeds from TimebootMs. Every raiser except RaisePairingCompleted and
 * RaiseStateChanged invokes its event on the calling thread; those two hand the call to
 * PostToUIThread. RaiseLocationChangedIfNeeded throttles location events, using
 * _lastChangedLocation and _lastRaiseLocationChangedTime as state kept across calls. Setting
 * TimebootMs runs AnalyzeTimeBootMs, which splits the value into eight hex digits and passes each
 * through Converter1_15to1_100 into Motor1SpeedPercent to Motor8SpeedPercent.
 */
using System;
using PrireRa.Geography;
using System.Threading.Tasks;
using PrireRa.Models;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CopterImplSharedPart()
        {
            // Runs once per type, before any instance is created or static member is read, so
            // every copter instance shares this half-second interval.
            _intervalToUpdateFlightTimeSpan = TimeSpan.FromSeconds(0.5);
        }

        #region Events
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseAttitudeChanged()
        {
            // The null-conditional reads the delegate once, so if the last handler is removed on
            // another thread between the check and the call, nothing is invoked on null; with no
            // subscribers this does nothing.
            AttitudeChanged?.Invoke(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseDataStreamReceived(PDataStreamType dataStreamType)
        {
            // The enum is converted by numeric value: it is first narrowed to byte, so only its
            // low 8 bits carry over, and is then reinterpreted as DataStreamType.
            DataStreamReceived?.Invoke(this, new DataStreamReceivedEventArgs((DataStreamType)(byte)dataStreamType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseHeartbeatReceived(HeartbeatReceivedEventArgs e)
        {
            HeartbeatReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseLocationChanged()
        {
            LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseLocationChangedIfNeeded()
        {
            // Time-based throttle. The first call always raises because the snapshot is still
            // null. After that, an event is raised only if at least 50 ms have passed since the
            // last raise. For example, after a raise at t=0 ms, a call at t=30 ms gives t-50 = -20
            // < 0 and is skipped, while a call at t=60 ms gives 10 >= 0 and raises.
            if (_lastChangedLocation == null || DateTime.Now.AddMilliseconds(-50) >= _lastRaiseLocationChangedTime)
            {
                // The event is raised before the snapshot is updated, so while handlers run,
                // _lastChangedLocation still holds the position from the previous raise.
                RaiseLocationChanged();

                //更改全局经纬度
                if (_lastChangedLocation == null)
                {
                    // The first raise builds the snapshot from this copter. Later raises overwrite
                    // its three fields in place, so the same object is reused for the life of the
                    // copter.
                    _lastChangedLocation = new EHLocation(this);
                }
                else
                {
                    _lastChangedLocation.Latitude = this.Latitude;
                    _lastChangedLocation.Longitude = this.Longitude;
                    _lastChangedLocation.Altitude = this.Altitude;
                }

                // The timestamp is read after the handlers have returned, so time spent in the
                // handlers pushes back the start of the next 50 ms window.
                _lastRaiseLocationChangedTime = DateTime.Now;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseMissionItemReceived(MissionItemReceivedEventArgs e)
        {
            MissionItemReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaisePairingCompleted(PairingCompletedEventArgs e)
        {
            // The handler is copied when the method is called, so only subscribers present now are
            // called when the posted action runs, even if the event has changed by then.
            EventHandler<PairingCompletedEventArgs> handler = PairingCompleted;
            if (handler != null)
            {
                // Unlike most raisers here, delivery goes through PostToUIThread instead of
                // running synchronously on the caller's thread.
                this.PostToUIThread(() =>
                {
                    handler(this, e);
                }, true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseSensorDataReceived(EventArgs e)
        {
            SensorDataReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseSensorOffsetsReceived(EventArgs e)
        {
            SensorOffsetsReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseScaleImu2Received(EventArgs e)
        {
            ScaleImu2Received?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseFileTransResultReceived(EventArgs e)
        {
            FileTransResultReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseTellCopterResultReceived(EventArgs e)
        {
            TellCopterResultReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseEncapsulatedDataReceived(EventArgs e)
        {
            EncapsulatedDataReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseSocketInfoReceived(EventArgs e)
        {
            SocketInfoReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseSeatsInfoReceived(EventArgs e)
        {
            SeatsInfoReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseCameraDownStreamReceived(EventArgs e)
        {
            CameraDownStreamReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseStateChanged(CopterState oldState, CopterState newState)
        {
            this.PostToUIThread(() =>
            {
                // StateChanged is read and the args are built only when the posted action runs, so
                // subscribers at that moment receive it. oldState and newState are the values
                // captured when the event was raised.
                StateChanged?.Invoke(this, new ValueChangedEventArgs<CopterState>(oldState, newState));
            }, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseSysStatusReceived(SystemStatusReceivedEventArgs e)
        {
            SystemStatusReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseBatteryErrorOccurred(BMSErrorsInfo e)
        {
            BatteryErrorOccurred?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseCameraStatusChanged(EventArgs e)
        {
            CameraStatusChanged?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseTargetPositionChanged(TargetPositionEventArgs e)
        {
            TargetPositionChanged?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseBatteryCommunicationFailed(BatteryCommunicationFailedEventArgs e)
        {
            BatteryCommunicationFailed?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseModeChanged(ValueChangedEventArgs<FlightMode> e)
        {
            ModeChanged?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseCCUDataReceived(CCUDataReceivedEventArgs e)
        {
            CCUDataReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseRadarObjectsRecieved(ExtSensorData e)
        {
            // Despite the method's name, this raises ExtSensorDataReceived.
            ExtSensorDataReceived?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseObstaclesDistanceReceived(ObstaclesDistance e)
        {
            ObstaclesDistanceReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Reacts to property-change notifications by name. Only IsConnected and IsUnlocked are
        /// handled; any other property name falls through the switch and nothing happens. Overrides
        /// can add cases.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Copter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsConnected):
                    {
                        // Only a drop to disconnected clears the two connection flags; becoming
                        // connected leaves them as they are.
                        if (!IsConnected)
                        {
                            IsCheckingConnection = false;
                            IsAbsolutelyConnected = false;
                        }
                        break;
                    }
                case nameof(IsUnlocked):
                    {
                        // On unlock, the current position becomes the take-off point and the
                        // per-flight distance, time and speed counters start again from zero.
                        if (IsUnlocked)
                        {
                            // A new EHLocation is assigned instead of changing the old one, so any
                            // code still holding the previous TakeOffPoint keeps the earlier
                            // values.
                            TakeOffPoint = new EHLocation()
                            {
                                Latitude = this.Latitude,
                                Longitude = this.Longitude,
                                Altitude = this.Altitude
                            };
                            // Records the unlock moment as the take-off time.
                            _takeOffTime = DateTime.Now;
                            FlightDistance = 0;
                            FlightDistance2D = 0;
                            FlightTimeSpan = TimeSpan.FromSeconds(0);

                            AirSpeed = 0;
                            GroundSpeed = 0;
                        }
                        else
                        {
                            // On lock, an active emergency hover is stopped; if none is active,
                            // nothing is done.
                            if (this.IsEmergencyHoverActive)
                            {
                                StopEmergencyHover();
                            }
                        }
                        break;
                    }
            }
        }
        #endregion Events

        #region IsGuidedInVTOL
        /// <summary>
        /// 用于固定翼 火星改变专用
        /// </summary>
        public bool IsGuidedInVTOL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _IsGuidedInVTOL;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Stored through the base class Set helper under the property's own name.
                Set(nameof(IsGuidedInVTOL), ref _IsGuidedInVTOL, value);
            }
        }
        #endregion IsGuidedInVTOL

        #region ConvertMavlinkMode
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertFlightModeToFixedWingMode(FlightMode mode, out Ac2modesForFixedWing outMode)
        {
            // The out parameter must be assigned on every path, so it starts as AUTO. When the
            // method returns false it is still AUTO, so callers must check the return value before
            // using it.
            outMode = Ac2modesForFixedWing.AUTO;

            // Each listed mode maps to the member with the same name, for example FlightMode.FBWA
            // to Ac2modesForFixedWing.FBWA. Any mode not listed, including every HELI_ value and
            // AUTOTUNE, returns false.
            switch (mode)
            {
                case FlightMode.ACRO://固定翼，火星改正确
                    outMode = Ac2modesForFixedWing.ACRO;
                    break;
                case FlightMode.AUTO:
                    outMode = Ac2modesForFixedWing.AUTO;
                    break;
                case FlightMode.CIRCLE:
                    outMode = Ac2modesForFixedWing.CIRCLE;
                    break;
                case FlightMode.CRUISE:
                    outMode = Ac2modesForFixedWing.CRUISE;
                    break;
                case FlightMode.FBWA:
                    outMode = Ac2modesForFixedWing.FBWA;
                    break;
                case FlightMode.FBWB:
                    outMode = Ac2modesForFixedWing.FBWB;
                    break;
                case FlightMode.GUIDED:
                    outMode = Ac2modesForFixedWing.GUIDED;
                    break;
                case FlightMode.LOITER:
                    outMode = Ac2modesForFixedWing.LOITER;
                    break;
                case FlightMode.MANUAL:
                    outMode = Ac2modesForFixedWing.MANUAL;
                    break;
                case FlightMode.RTL:
                    outMode = Ac2modesForFixedWing.RTL;
                    break;
                case FlightMode.STABILIZE:
                    outMode = Ac2modesForFixedWing.STABILIZE;
                    break;
                case FlightMode.TRAINING:
                    outMode = Ac2modesForFixedWing.TRAINING;
                    break;
                case FlightMode.AVOID_ADSB:
                    outMode = Ac2modesForFixedWing.AVOID_ADSB;
                    break;
                case FlightMode.INITIALISING:
                    outMode = Ac2modesForFixedWing.INITIALISING;
                    break;
                case FlightMode.QHOVER:
                    outMode = Ac2modesForFixedWing.QHOVER;
                    break;
                case FlightMode.QLAND:
                    outMode = Ac2modesForFixedWing.QLAND;
                    break;
                case FlightMode.QLOITER:
                    outMode = Ac2modesForFixedWing.QLOITER;
                    break;
                case FlightMode.QRTL:
                    outMode = Ac2modesForFixedWing.QRTL;
                    break;
                case FlightMode.QSTABILIZE:
                    outMode = Ac2modesForFixedWing.QSTABILIZE;
                    break;
                case FlightMode.GROUND_RUN:
                    outMode = Ac2modesForFixedWing.GROUND_RUN;
                    break;
                case FlightMode.QTAKEOFF:
                    outMode = Ac2modesForFixedWing.QTAKEOFF;
                    break;
                default:
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertFlightModeToHelicopterMode(FlightMode mode, out Ac2modesForHelicopter outMode)
        {
            // Starts as ACRO so the out parameter is always assigned; after a false return it is
            // still ACRO and should not be used.
            outMode = Ac2modesForHelicopter.ACRO;

            // Each HELI_ value maps to the helicopter member without the prefix, for example
            // HELI_POSHOLD to POSHOLD. Any FlightMode without the HELI_ prefix returns false.
            switch (mode)
            {
                case FlightMode.HELI_ACRO:
                    outMode = Ac2modesForHelicopter.ACRO;
                    break;
                case FlightMode.HELI_ALT_HOLD:
                    outMode = Ac2modesForHelicopter.ALT_HOLD;
                    break;
                case FlightMode.HELI_AUTO:
                    outMode = Ac2modesForHelicopter.AUTO;
                    break;
                case FlightMode.HELI_AUTOTUNE:
                    outMode = Ac2modesForHelicopter.AUTOTUNE;
                    break;
                case FlightMode.HELI_AVOID_ADSB:
                    outMode = Ac2modesForHelicopter.AVOID_ADSB;
                    break;
                case FlightMode.HELI_BRAKE:
                    outMode = Ac2modesForHelicopter.BRAKE;
                    break;
                case FlightMode.HELI_CIRCLE:
                    outMode = Ac2modesForHelicopter.CIRCLE;
                    break;
                case FlightMode.HELI_DRIFT:
                    outMode = Ac2modesForHelicopter.DRIFT;
                    break;
                case FlightMode.HELI_FLIP:
                    outMode = Ac2modesForHelicopter.FLIP;
                    break;
                case FlightMode.HELI_GUIDED:
                    outMode = Ac2modesForHelicopter.GUIDED;
                    break;
                case FlightMode.HELI_GUIDED_NOGPS:
                    outMode = Ac2modesForHelicopter.GUIDED_NOGPS;
                    break;
                case FlightMode.HELI_LAND:
                    outMode = Ac2modesForHelicopter.LAND;
                    break;
                case FlightMode.HELI_LOITER:
                    outMode = Ac2modesForHelicopter.LOITER;
                    break;
                case FlightMode.HELI_POSHOLD:
                    outMode = Ac2modesForHelicopter.POSHOLD;
                    break;
                case FlightMode.HELI_RTL:
                    outMode = Ac2modesForHelicopter.RTL;
                    break;
                case FlightMode.HELI_SPORT:
                    outMode = Ac2modesForHelicopter.SPORT;
                    break;
                case FlightMode.HELI_STABILIZE:
                    outMode = Ac2modesForHelicopter.STABILIZE;
                    break;
                case FlightMode.HELI_THROW:
                    outMode = Ac2modesForHelicopter.THROW;
                    break;
                default:
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static bool ConvertMavlinkModeToFlightModeForFixedWing(uint mode, out FlightMode outMode)
        {
            // GPS is only the value the out parameter holds when no case matches and the method
            // returns false.
            outMode = FlightMode.GPS;
            // Maps raw numbers to fixed-wing modes, for example 0 to MANUAL, 5 to FBWA and 15 to
            // GUIDED. The numbers 9, 13, 23 and anything above 24 have no case and return false.
            // Number 8 gives AUTOTUNE, which ConvertFlightModeToFixedWingMode does not map back.
            switch (mode)
            {
                case 4:
                    outMode = FlightMode.ACRO;//固定翼，火星改正确
                    break;
                case 10:
                    outMode = FlightMode.AUTO;
                    break;
                case 8:
                    outMode = FlightMode.AUTOTUNE;
                    break;
                case 1:
                    outMode = FlightMode.CIRCLE;
                    break;
                case 7:
                    outMode = FlightMode.CRUISE;
                    break;
                case 5:
                    outMode = FlightMode.FBWA;
                    break;
                case 6:
                    outMode = FlightMode.FBWB;
                    break;
                case 15:
                    outMode = FlightMode.GUIDED;
                    break;
                case 12:
                    outMode = FlightMode.LOITER;
                    break;
                case 0:
                    outMode = FlightMode.MANUAL;
                    break;
                case 11:
                    outMode = FlightMode.RTL;
                    break;
                case 2:
                    outMode = FlightMode.STABILIZE;
                    break;
                case 3:
                    outMode = FlightMode.TRAINING;
                    break;
                case 14:
                    outMode = FlightMode.AVOID_ADSB;
                    break;
                case 16:
                    outMode = FlightMode.INITIALISING;
                    break;
                case 17:
                    outMode = FlightMode.QSTABILIZE;
                    break;
                case 18:
                    outMode = FlightMode.QHOVER;
                    break;
                case 19:
                    outMode = FlightMode.QLOITER;
                    break;
                case 20:
                    outMode = FlightMode.QLAND;
                    break;
                case 21:
                    outMode = FlightMode.QRTL;
                    break;
                case 22:
                    outMode = FlightMode.GROUND_RUN;
                    break;
                case 24:
                    outMode = FlightMode.QTAKEOFF;
                    break;
                default:
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static bool ConvertMavlinkModeToFlightModeForHelicopter(uint mode, out FlightMode outMode)
        {
            // As in the fixed-wing version, GPS is left in the out parameter only when the method
            // returns false.
            outMode = FlightMode.GPS;
            // Maps raw numbers to HELI_ modes, for example 0 to HELI_STABILIZE and 9 to HELI_LAND.
            // The numbers 8, 10, 12 and anything above 20 have no case and return false. The same
            // number can mean a different mode in the fixed-wing table: 4 is HELI_GUIDED here but
            // ACRO there.
            switch (mode)
            {
                case 0:
                    outMode = FlightMode.HELI_STABILIZE;
                    break;
                case 1:
                    outMode = FlightMode.HELI_ACRO;
                    break;
                case 2:
                    outMode = FlightMode.HELI_ALT_HOLD;
                    break;
                case 3:
                    outMode = FlightMode.HELI_AUTO;
                    break;
                case 4:
                    outMode = FlightMode.HELI_GUIDED;
                    break;
                case 5:
                    outMode = FlightMode.HELI_LOITER;
                    break;
                case 6:
                    outMode = FlightMode.HELI_RTL;
                    break;
                case 7:
                    outMode = FlightMode.HELI_CIRCLE;
                    break;
                case 9:
                    outMode = FlightMode.HELI_LAND;
                    break;
                case 11:
                    outMode = FlightMode.HELI_DRIFT;
                    break;
                case 13:
                    outMode = FlightMode.HELI_SPORT;
                    break;
                case 14:
                    outMode = FlightMode.HELI_FLIP;
                    break;
                case 15:
                    outMode = FlightMode.HELI_AUTOTUNE;
                    break;
                case 16:
                    outMode = FlightMode.HELI_POSHOLD;
                    break;
                case 17:
                    outMode = FlightMode.HELI_BRAKE;
                    break;
                case 18:
                    outMode = FlightMode.HELI_THROW;
                    break;
                case 19:
                    outMode = FlightMode.HELI_AVOID_ADSB;
                    break;
                case 20:
                    outMode = FlightMode.HELI_GUIDED_NOGPS;
                    break;
                default:
                    return false;
            }
            return true;
        }
        #endregion ConvertMavlinkMode

        #region CurrEnginRpm/TargEngineRpm
        /// <summary>
        /// 燃料发动机当前转速
        /// </summary>
        public float CurrEnginRpm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _CurrEnginRpm;
            }
            // The protected setter means only this class and its subclasses can update the
            // reading; outside code can only read it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                Set(nameof(CurrEnginRpm), ref _CurrEnginRpm, value);
            }
        }

        public float TargEngineRpm
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _TargEngineRpm;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                Set(nameof(TargEngineRpm), ref _TargEngineRpm, value);
            }
        }
        #endregion CurrEnginRpm/TargEngineRpm

        #region others
        /// <summary>
        /// Holds a packed value rather than only a time. Each set decodes it again into the eight
        /// motor percentages, even if the value has not changed.
        /// </summary>
        internal uint TimebootMs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _TimebootMs;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Stored directly, not through Set, so assigning TimebootMs sends no change
                // notification of its own; only the eight motor properties are set through Set.
                _TimebootMs = value;
                AnalyzeTimeBootMs(_TimebootMs);
            }
        }

        public float Motor1SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto1SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Each motor property is set through the base class Set helper under its own name;
                // AnalyzeTimeBootMs assigns all eight on every decode.
                Set(nameof(Motor1SpeedPercent), ref _moto1SpeedPercent, value);
            }
        }
        public float Motor2SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto2SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor2SpeedPercent), ref _moto2SpeedPercent, value);
            }
        }
        public float Motor3SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto3SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor3SpeedPercent), ref _moto3SpeedPercent, value);
            }
        }
        public float Motor4SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto4SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor4SpeedPercent), ref _moto4SpeedPercent, value);
            }
        }
        public float Motor5SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto5SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor5SpeedPercent), ref _moto5SpeedPercent, value);
            }
        }
        public float Motor6SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto6SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor6SpeedPercent), ref _moto6SpeedPercent, value);
            }
        }
        public float Motor7SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto7SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor7SpeedPercent), ref _moto7SpeedPercent, value);
            }
        }
        public float Motor8SpeedPercent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _moto8SpeedPercent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Set(nameof(Motor8SpeedPercent), ref _moto8SpeedPercent, value);
            }
        }

        /// <summary>
        /// Turns one hex digit (0 to 15) into a fraction. 0 gives 0 and 1 gives 0.01. Above that
        /// the result is (value-1)/14 + 0.01, so 8 gives 7/14 + 0.01 = 0.51 and 15 gives 14/14 +
        /// 0.01 = 1.01. The input comes from a single hex digit, so it is never negative.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private float Converter1_15to1_100(int value)
        {
            if (value == 0)
            {
                return 0.00f;
            }
            else if (value == 1)
            {
                return 0.01f;
            }
            else
            {
                return ((value - 1) / 14.0f) + 0.01f;
            }
        }
        //分析收到的time_boot_ms
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeTimeBootMs(uint value)
        {
            // Formats as uppercase hex and pads to eight characters. A uint has at most eight hex
            // digits, so the string is always exactly eight long and every Substring index below
            // is in range.
            var hexDigits = value.ToString("X").PadLeft(8, '0');
            // Motor1 takes the last, lowest-order hex digit, and each following motor takes the
            // next digit to the left, up to Motor8 from the first. For example, 0x000000F1 gives
            // "000000F1": Motor1 reads '1' and gets 0.01, Motor2 reads 'F' (15) and gets 1.01, and
            // Motor3 to Motor8 read '0' and get 0.
            this.Motor1SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 1, 1), 16)));
            this.Motor2SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 2, 1), 16)));
            this.Motor3SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 3, 1), 16)));
            this.Motor4SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 4, 1), 16)));
            this.Motor5SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 5, 1), 16)));
            this.Motor6SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 6, 1), 16)));
            this.Motor7SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 7, 1), 16)));
            // Convert.ToInt32 with base 16 parses the single character, so each call yields a
            // value from 0 to 15.
            this.Motor8SpeedPercent = (Converter1_15to1_100(Convert.ToInt32(hexDigits.Substring(hexDigits.Length - 8, 1), 16)));
        }

        public async Task SetMobileControlWithoutYawLimitAsync(ushort? ch1, ushort? ch2, ushort? ch3, ushort? ch4, ushort? ch5, ushort? ch6, ushort? ch7, ushort? ch8, float? yaw)
        {
            // Passes ch1 to ch8 and yaw through unchanged and fills the eight positions between
            // them with null.
            SetTargets(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8, null, null, null, null, null, null, null, null, yaw);
            // Targets are set before the send is awaited. ConfigureAwait(false) means the method
            // does not resume on the caller's synchronization context, so any code after this
            // await must not need the UI thread.
            await SetMobileControlAsync().ConfigureAwait(false);
        }
        #endregion others
    }
}
