/*
 * Holds a copter's live state and sensor readings as properties of a partial class. Most setters
 * pass the property name, the backing field by reference and the new value to the base class's
 * Set<T>. Many setters are protected, so only the class and its subclasses write them while any
 * caller can read. State and Mode carry the real logic: both branch on IsNewFCS, Mode can derive
 * the state from the new mode, and each raises its own changed event carrying the previous and
 * current value. Sensor lists and power components are exposed as references to stored objects.
 */
using System;
using System.Collections.Generic;
using PrireRa.Copters;
using PrireRa.Geography;
using PrireRa.Models;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : PrireRa.EHObservableObject, PrireRa.Geography.ILocation, ILocation2D
    {
        /// <summary>
        /// The string literal given to Set&lt;T&gt; is typed by hand next to the property name, so
        /// renaming a property does not rename the literal; every setter in this class that calls
        /// Set&lt;T&gt; follows the same pattern.
        /// </summary>
        public short MagZ2
        {
            get { return _MagZ2; }
            set
            {
                base.Set<short>("MagZ2", ref _MagZ2, value);

            }
        }

        public float MagOftX
        {
            get { return _MagOftX; }
            set
            {
                base.Set<float>("MagOftX", ref _MagOftX, value);

            }
        }

        public float MagOftY
        {
            get { return _MagOftY; }
            set
            {
                base.Set<float>("MagOftY", ref _MagOftY, value);

            }
        }

        public float MagOftZ
        {
            get { return _MagOftZ; }
            set
            {
                base.Set<float>("MagOftZ", ref _MagOftZ, value);

            }
        }

        /// <summary>
        /// The raw accelerometer and second magnetometer axes are stored as short, while the MagOft
        /// values are float, so callers cannot mix them without a conversion.
        /// </summary>
        public short AccX
        {
            get { return _AccX; }
            set
            {
                base.Set<short>("AccX", ref _AccX, value);

            }
        }

        public short AccY
        {
            get { return _AccY; }
            set
            {
                base.Set<short>("AccY", ref _AccY, value);

            }
        }

        public short AccZ
        {
            get { return _AccZ; }
            set
            {
                base.Set<short>("AccZ", ref _AccZ, value);

            }
        }

        public short AccX2
        {
            get { return _AccX2; }
            set
            {
                base.Set<short>("AccX2", ref _AccX2, value);

            }
        }

        public short AccY2
        {
            get { return _AccY2; }
            set
            {
                base.Set<short>("AccY2", ref _AccY2, value);

            }
        }

        public short AccZ2
        {
            get { return _AccZ2; }
            set
            {
                base.Set<short>("AccZ2", ref _AccZ2, value);

            }
        }


        /// <summary>
        /// Null is a distinct value here and is not the same as a count of zero. The setter assigns
        /// the backing field directly instead of calling Set&lt;T&gt;, so none of Set&lt;T&gt;'s
        /// handling runs when this value changes.
        /// </summary>
        public ushort? MissionCount
        {
            get { return ye; }
            protected set
            {
                ye = value;
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                base.Set<string>("Name", ref _Name, value);

            }
        }

        /// <summary>
        /// Pitch, Roll and Yaw can only be written from inside the class hierarchy, while any
        /// caller can read them.
        /// </summary>
        public float Pitch
        {
            get { return _Pitch; }
            protected set
            {
                base.Set<float>("Pitch", ref _Pitch, value);

            }
        }
        public float Roll
        {
            get { return _Roll; }
            protected set
            {
                base.Set<float>("Roll", ref _Roll, value);

            }
        }

        /// <summary>
        /// Which path runs depends on IsNewFCS, which is read again on every assignment, so the
        /// rule in force can change if that flag changes.
        /// </summary>
        public CopterState State
        {
            get { return _State; }
            protected set
            {
                // The previous state is captured before Set<T> runs, because Set<T> writes through
                // the ref and the old value would otherwise be lost before RaiseStateChanged.
                var old = _State;

                if (IsNewFCS)
                {

                    // With the new flight controller the requested value is stored as given, and
                    // the event fires only when Set<T> returns true.
                    if (base.Set("State", ref _State, value))
                    {
                        this.RaiseStateChanged(old, value);
                    }
                }
                else
                {
                    // On the old path a non-null _forcedState takes priority over the requested
                    // value. For example, with _forcedState holding A and a request for B, A is
                    // what gets stored. If the stored state is already A, the event is raised only
                    // if Set<T> returns true.
                    if (base.Set<CopterState>("State", ref _State, this._forcedState ?? value))
                    {
                        // _State is passed instead of value so that listeners see what was
                        // actually stored, which is the forced state whenever one overrides the
                        // request.
                        this.RaiseStateChanged(old, _State);
                    }
                }
            }
        }

        public InnerMode InnerMode
        {
            get { return _InnerMode; }
            protected set
            {
                base.Set<InnerMode>("InnerMode", ref _InnerMode, value);

            }
        }

        /// <summary>
        /// A repeated message still goes through Set&lt;T&gt;, but the timestamp moves only when
        /// Set&lt;T&gt; returns true.
        /// </summary>
        public string StatusText
        {
            get { return _StatusText; }
            protected set
            {
                if (base.Set<string>("StatusText", ref _StatusText, value))
                {
                    // DateTime.Now records local wall-clock time, not UTC.
                    _lastUpdateStatusTextTime = DateTime.Now;
                }
            }
        }

        public PrireRa.Geography.ILocation TakeOffPoint
        {
            get { return _TakeOffPoint; }
            set
            {
                base.Set<PrireRa.Geography.ILocation>("TakeOffPoint", ref _TakeOffPoint, value);

            }
        }

        public string UniqueId
        {
            get { return _UniqueId; }

            set
            {
                base.Set<string>("UniqueId", ref _UniqueId, value);
            }
        }

        public float Yaw
        {
            get { return _Yaw; }
            protected set { base.Set<float>("Yaw", ref _Yaw, value); }
        }

        public FlightMode Mode
        {
            get { return _Mode; }
            set
            {
                // The mode before the assignment is kept so that the change check at the end can
                // compare it with whatever _Mode holds after either branch has run.
                var oldState = _Mode;

                if (IsNewFCS)
                {
                    // Because && binds tighter than ||, the state is re-derived if Set<T> returns
                    // true and either the copter is unlocked with a desired state other than
                    // Disconnect, or the change is from AutoMissionForced to GPSHoldPosition. That
                    // second case applies even while the copter is locked.
                    if (base.Set<FlightMode>("Mode", ref _Mode, value)
                        && (IsUnlocked && DesiredState != CopterState.Disconnect || (oldState == FlightMode.AutoMissionForced && value == FlightMode.GPSHoldPosition)))
                    {
                        //根据模式设置_State
                        this.SetStateAccordingToModeNew(value);
                    }
                }
                else
                {
                    // This branch never calls Set<T>, so whether _Mode changes on the old path
                    // depends entirely on UpdateStateByModeOld.
                    this.UpdateStateByModeOld(value);
                }


                // The event is based on the field's final value rather than on Set<T>'s result, so
                // it covers both branches. It fires only when the stored mode ends up different
                // from the old one.
                if (oldState != _Mode)
                {
                    this.RaiseModeChanged(new ValueChangedEventArgs<FlightMode>(oldState, _Mode));
                }
            }
        }

        /// <summary>
        /// The four health flags are read-only outside the class hierarchy.
        /// </summary>
        public bool IsCompassBadHealth
        {
            get { return _IsCompassBadHealth; }
            protected set
            {
                base.Set<bool>("IsCompassBadHealth", ref _IsCompassBadHealth, value);
            }
        }

        public bool IsBarometerBadHealth
        {
            get { return _IsBarometerBadHealth; }
            protected set
            {
                base.Set<bool>("IsBarometerBadHealth", ref _IsBarometerBadHealth, value);

            }
        }

        public bool IsAccelBadHealth
        {
            get { return _IsAccelBadHealth; }
            protected set
            {
                base.Set<bool>("IsAccelBadHealth", ref _IsAccelBadHealth, value);
            }
        }

        public bool IsGyroBadHealth
        {
            get { return _IsGyroBadHealth; }
            protected set
            {
                base.Set<bool>("IsGyroBadHealth", ref _IsGyroBadHealth, value);
            }
        }

        public ArmStateType ArmState
        {
            get { return _ArmState; }
            protected set
            {
                base.Set<ArmStateType>("ArmState", ref _ArmState, value);
            }
        }

        public bool IsCoveredChannelByGCS
        {
            get { return _IsCoveredChannelByGCS; }
            protected set
            {
                base.Set<bool>("IsCoveredChannelByGCS", ref _IsCoveredChannelByGCS, value);
            }
        }

        /// <summary>
        /// Like MissionCount, this public setter assigns the field directly without Set&lt;T&gt;.
        /// </summary>
        public byte RemRssi
        {
            get { return yf; }
            set { yf = value; }
        }

        public bool FailSafe
        {
            get { return _FailSafe; }
            set
            {
                base.Set<bool>("FailSafe", ref _FailSafe, value);
            }
        }

        public FailSafeType FailSafeType
        {
            get { return _FailSafeType; }
            set
            {
                base.Set<FailSafeType>("FailSafeType", ref _FailSafeType, value);
            }
        }

        public FailSafeType2 FailSafeType2
        {
            get { return _FailSafeType2; }
            set
            {
                base.Set<FailSafeType2>("FailSafeType2", ref _FailSafeType2, value);
            }
        }


        /// <summary>
        /// CopterType has a public setter, unlike ApType, which only the class hierarchy can
        /// assign.
        /// </summary>
        public PrireRaCopterType CopterType
        {
            get { return _CopterType; }
            set
            {
                base.Set<PrireRaCopterType>("CopterType", ref _CopterType, value);
            }
        }

        public ApType ApType
        {
            get { return _ApType; }
            protected set
            {
                base.Set<ApType>("ApType", ref _ApType, value);
            }
        }

        public ulong BallCameraHeartbeatCount
        {
            get { return _BallCameraHeartbeatCount; }
            protected set
            {
                base.Set<ulong>("BallCameraHeartbeatCount", ref _BallCameraHeartbeatCount, value);
            }
        }

        /// <summary>
        /// ParamIndex and ParamCount are both publicly settable, and nothing here checks that the
        /// index stays below the count.
        /// </summary>
        public int ParamIndex
        {
            get { return _ParamIndex; }
            set
            {
                base.Set<int>("ParamIndex", ref _ParamIndex, value);
            }
        }



        public int ParamCount
        {
            get { return _ParamCount; }
            set
            {
                base.Set<int>("ParamCount", ref _ParamCount, value);
            }
        }

        public short NavBearing
        {
            get { return _NavBearing; }
            set
            {
                base.Set<short>("NavBearing", ref _NavBearing, value);
            }
        }

        public float TargetAlt
        {
            get
            {
                return _TargetAlt;
            }

            set
            {
                base.Set<float>("TargetAlt", ref _TargetAlt, value);
            }
        }

        public IgnitionStateType IgnitionState
        {
            get { return _IgnitionState; }
            set
            {
                base.Set<IgnitionStateType>("IgnitionState", ref _IgnitionState, value);
            }
        }

        public AutoIgnitionType AutoIgnitionState
        {
            get { return _AutoIgnitionState; }
            set
            {
                base.Set<AutoIgnitionType>("AutoIgnitionState", ref _AutoIgnitionState, value);
            }
        }

        public ThrottleStateType ThrottleState
        {
            get { return _ThrottleState; }
            set
            {
                base.Set<ThrottleStateType>("ThrottleState", ref _ThrottleState, value);
            }
        }

        public FireChannelStateType FireChannelState
        {
            get { return _FireChannelState; }
            set
            {
                base.Set<FireChannelStateType>("FireChannelState", ref _FireChannelState, value);
            }
        }

        /// <summary>
        /// This property reads and writes _channelMidValue. It skips Set&lt;T&gt;, and because it
        /// is virtual a subclass can supply its own value in place of the field.
        /// </summary>
        public virtual ushort ChannelTrimValue
        {
            get
            {
                return _channelMidValue;
            }

            set
            {
                _channelMidValue = value;
            }
        }

        /// <summary>
        /// The minimum and maximum accessors store whatever they are given; nothing here keeps
        /// ChannelMinValue at or below ChannelMaxValue.
        /// </summary>
        public virtual ushort ChannelMaxValue
        {
            get
            {
                return _channelMaxValue;
            }

            set
            {
                _channelMaxValue = value;
            }
        }

        public virtual ushort ChannelMinValue
        {
            get
            {
                return _channelMinValue;
            }

            set
            {
                _channelMinValue = value;
            }
        }



        /// <summary>
        /// GPSIndexInUsed is an int with no bounds check against the length of GPSs.
        /// </summary>
        public int GPSIndexInUsed
        {
            get { return _GPSIndexInUsed; }

            protected set
            {
                base.Set<int>("GPSIndexInUsed", ref _GPSIndexInUsed, value);
            }

        }

        public bool IsInSlowLoiter
        {
            get { return _IsInSlowLoiter; }

            protected set
            {
                base.Set<bool>("IsInSlowLoiter", ref _IsInSlowLoiter, value);
            }

        }

        /// <summary>
        /// The getter returns the stored list itself, so callers can add or remove entries in
        /// place. The protected setter replaces the whole list reference, and anyone holding the
        /// old list keeps the old object.
        /// </summary>
        public List<GPS> GPSs
        {
            get { return _gpsList; }
            protected set { _gpsList = value; }
        }

        /// <summary>
        /// Accelerometers and the sensor lists after it have no setter, so their list references
        /// cannot be replaced through these properties, although their contents can still be
        /// changed through the returned reference.
        /// </summary>
        public List<Accelerometer> Accelerometers
        {
            get { return _accelerometers; }
        }

        public List<Barometer> Barometers
        {
            get { return _barometers; }
        }

        public List<Gyro> Gyros
        {
            get { return _gyros; }
        }

        public List<Radar> Radars
        {
            get { return _radars; }
        }

        public List<Compass> Compasses
        {
            get { return _compasses; }
        }

        public List<VisualNavigation> VisNavs
        {
            get { return _visualNavigations; }
        }

        public List<PMU> PMUs
        {
            get { return _pmus; }
        }

        public List<PCU> PCUs
        {
            get { return _pcus; }
        }

        /// <summary>
        /// Engine, PowerBattery and BMS return the stored component objects directly, not copies.
        /// </summary>
        public Engine Engine
        {
            get { return _engine; }
        }

        public PowerBattery PowerBattery
        {
            get { return _powerBattery; }
        }

        public BMS BMS
        {
            get { return _bms; }
        }

        /// <summary>
        /// Explicit add and remove accessors combine handlers into a delegate with += and -=.
        /// Removing a handler that was never added leaves the delegate unchanged.
        /// </summary>
        public event EventHandler AltitudeChanged
        {
            add { yv += value; }
            remove { yv -= value; }
        }
    }
}
