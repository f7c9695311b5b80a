/*
 * Part of an abstract copter base class that keeps shared telemetry and status values (battery
 * cell extremes, hot-backup voting, sensor and device lists, RC channels, servo outputs), declares
 * the abstract command hooks that derived classes implement, and maps changes in flight mode and
 * lock status onto CopterState. Most values are private fields exposed through properties whose
 * setters pass the property's name to the base class Set method. UpdateStateByModeOld is the entry
 * point for a new flight mode: it stores the mode, announces the change, and only while unlocked
 * derives a new State. UpdateAfterIsUnlockedChanged sets State from the lock flag alone, so the
 * two methods together decide State.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PrireRa.Geography;
using PrireRa.Logging;
using PrireRa.Models;
using System.Threading.Tasks;
using System.Threading;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation
    {
        /// <summary>
        /// Backing field for IsOperatingLandGear; only this class and its subclasses can write it,
        /// through the protected setter.
        /// </summary>
        private bool _isOperatingLandGear;

        #region CommandSet Reserved
        /// <summary>
        /// Reserved command.
        /// @EN Reserved command.
        /// @CN 保留命令。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task CircleAsync()
        {
            // DesiredState is recorded before the mode request starts, so it already holds Circle
            // while the request is pending and whatever the request returns.
            DesiredState = CopterState.Circle;
            // The SetModeAsync task is returned without awaiting, so any failure surfaces only to
            // the caller that awaits it.
            return SetModeAsync(FlightMode.Circle);
        }
        #endregion


        /// <summary>
        /// Callers outside the class hierarchy can read this flag but not change it, because the
        /// setter is protected.
        /// </summary>
        public bool IsOperatingLandGear
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._isOperatingLandGear;
            // Routes the write through the base class Set with the property's name, the same
            // pattern every writable property in this file follows.
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set { this.Set(nameof(this.IsOperatingLandGear), ref this._isOperatingLandGear, value); }
        }

        /// <summary>
        /// MaxCellVolt, MinCellVolt and their index properties are separate values; nothing here
        /// ties a voltage to its index or keeps the minimum at or below the maximum, so whoever
        /// writes them must write consistent pairs.
        /// </summary>
        private float _MaxCellVolt;
        public float MaxCellVolt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MaxCellVolt;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MaxCellVolt), ref this._MaxCellVolt, value); }
        }

        private float _MinCellVolt;
        public float MinCellVolt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MinCellVolt;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MinCellVolt), ref this._MinCellVolt, value); }
        }

        /// <summary>
        /// The indexes are bytes, so a cell index ranges from 0 to 255.
        /// </summary>
        private byte _MinCellIndex;
        public byte MinCellIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MinCellIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MinCellIndex), ref this._MinCellIndex, value); }
        }

        private byte _MaxCellIndex;
        public byte MaxCellIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MaxCellIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MaxCellIndex), ref this._MaxCellIndex, value); }
        }

        /// <summary>
        /// IsMasterFC, HotBackupIndex, HotBackupTotal and the vote and alive flags below form the
        /// hot-backup status set; each is stored and announced on its own, with no cross-check
        /// between them.
        /// </summary>
        private bool _IsMasterFC;
        public bool IsMasterFC
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsMasterFC;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsMasterFC), ref this._IsMasterFC, value); }
        }

        private byte _HotBackupIndex;
        public byte HotBackupIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._HotBackupIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.HotBackupIndex), ref this._HotBackupIndex, value); }
        }

        private bool _IsHotBackupStartupOK;
        public bool IsHotBackupStartupOK
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsHotBackupStartupOK;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsHotBackupStartupOK), ref this._IsHotBackupStartupOK, value); }
        }

        private MasterSwitchType _MasterSwitchReason;
        public MasterSwitchType MasterSwitchReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MasterSwitchReason;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MasterSwitchReason), ref this._MasterSwitchReason, value); }
        }

        /// <summary>
        /// MasterVoteFailedReason uses HotBackupVoteReasonType2, while the self, previous and next
        /// vote reasons below use HotBackupVoteReasonType, so the two groups cannot be assigned to
        /// each other.
        /// </summary>
        private HotBackupVoteReasonType2 _MasterVoteFailedReason;
        public HotBackupVoteReasonType2 MasterVoteFailedReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._MasterVoteFailedReason;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.MasterVoteFailedReason), ref this._MasterVoteFailedReason, value); }
        }

        private bool _IsPrevRemoteAlive;
        public bool IsPrevRemoteAlive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsPrevRemoteAlive;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsPrevRemoteAlive), ref this._IsPrevRemoteAlive, value); }
        }

        private bool _IsNextRemoteAlive;
        public bool IsNextRemoteAlive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsNextRemoteAlive;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsNextRemoteAlive), ref this._IsNextRemoteAlive, value); }
        }

        private byte _HotBackupTotal;
        public byte HotBackupTotal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._HotBackupTotal;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.HotBackupTotal), ref this._HotBackupTotal, value); }
        }

        private HotBackupVoteReasonType _SelfVoteFailedReason;
        public HotBackupVoteReasonType SelfVoteFailedReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._SelfVoteFailedReason;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.SelfVoteFailedReason), ref this._SelfVoteFailedReason, value); }
        }

        private HotBackupVoteReasonType _PrevRemoteVoteFailedReason;
        public HotBackupVoteReasonType PrevRemoteVoteFailedReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._PrevRemoteVoteFailedReason;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.PrevRemoteVoteFailedReason), ref this._PrevRemoteVoteFailedReason, value); }
        }

        private HotBackupVoteReasonType _NextRemoteVoteFailedReason;
        public HotBackupVoteReasonType NextRemoteVoteFailedReason
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._NextRemoteVoteFailedReason;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.NextRemoteVoteFailedReason), ref this._NextRemoteVoteFailedReason, value); }
        }

        private bool _IsHotBackupVoteEnabled;
        public bool IsHotBackupVoteEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsHotBackupVoteEnabled;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsHotBackupVoteEnabled), ref this._IsHotBackupVoteEnabled, value); }
        }

        private bool _IsADIInside;
        public bool IsADIInside
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsADIInside;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsADIInside), ref this._IsADIInside, value); }
        }

        private bool _IsCBUInside;
        public bool IsCBUInside
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._IsCBUInside;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.Set(nameof(this.IsCBUInside), ref this._IsCBUInside, value); }
        }

        /// <summary>
        /// Readonly, so the list reference can only be set during construction; the property hands
        /// out that same list instance, letting callers change its contents but not replace it.
        /// </summary>
        private readonly List<StgEscInfo> _stgEscInfos;
        public List<StgEscInfo> StgEscInfos
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._stgEscInfos;
        }

        /// <summary>
        /// Same pattern as the ESC list: a readonly reference exposed through a get-only property.
        /// </summary>
        private readonly PrireRaSelfDevelopedBcuInfo _stgBcuInfo;
        public PrireRaSelfDevelopedBcuInfo StgBcuInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this._stgBcuInfo;
        }

        /// <summary>
        /// Nullable forced state; UpdateStateByModeOld sets it back to null when the previous mode
        /// is Auto or one of two numeric mode values and the forced state equals the CopterState
        /// cast from -98.
        /// </summary>
        protected CopterState? _forcedState;
        /// <summary>
        /// Cleared by UpdateStateByModeOld when the copter is Following and the new mode is not
        /// Guided or one of the two numeric modes accepted there.
        /// </summary>
        protected bool _shouldFollow;
        private bool _followKeepYawDifference;
        private bool _followKeep3DRelativeLocations;

        protected bool _isActive;

        /// <summary>
        /// Nullable, so the absence of any recorded altitude is separate from an altitude of zero.
        /// </summary>
        protected float? _lastChangedAlt;
        protected EHLocation _lastChangedLocation;
        protected DateTime _lastRaiseAltitudeChangedTime;
        protected DateTime _lastRaiseLocationChangedTime;
        protected DateTime _lastRaiseBmsAlartTime;

        protected DateTime? _takeOffTime;
        private static readonly TimeSpan _intervalToUpdateFlightTimeSpan;

        protected int _followActionId;
        private float _followAltDifference;
        private float _followDistance;
        protected bool _followKeepAltDiff;
        protected bool _followKeepFacingTarget;
        protected bool _followKeepYawDiff;

        private ILocation _followLastDestination;

        protected IVisibleStatus _followTarget;
        private float _followSelfDirectionFromTarget;

        protected float _followTargetOriginalAlt;
        private float _followTargetOriginalYaw;

        private IAvatarSource _avatarSource;
        private DateTime _lastUpdateStatusTextTime;

        private int _ParamIndex;
        private int _ParamCount;
        private float _TargetAlt;
        private IgnitionStateType _IgnitionState;
        private AutoIgnitionType _AutoIgnitionState;
        private CancellationTokenSource _workingCts;
        private float _AirSpeed;
        private float _Altitude;
        private bool _CanTakeOff;
        private ushort _Channel1;
        private ushort _Channel2;
        private ushort _Channel3;
        private ushort _Channel4;
        private ushort _Channel5;
        private ushort _Channel6;
        private ushort _Channel7;
        private ushort _Channel8;
        protected ushort _CurrentMissionSeq;
        /// <summary>
        /// The desired channel values are nullable, so each of the sixteen channels can be left
        /// without a desired value.
        /// </summary>
        private ushort? _DesiredChannel1;
        private ushort? _DesiredChannel2;
        private ushort? _DesiredChannel3;
        private ushort? _DesiredChannel4;
        private ushort? _DesiredChannel5;
        private ushort? _DesiredChannel6;
        private ushort? _DesiredChannel7;
        private ushort? _DesiredChannel8;
        private ushort? _DesiredChannel9;
        private ushort? _DesiredChannel10;
        private ushort? _DesiredChannel11;
        private ushort? _DesiredChannel12;
        private ushort? _DesiredChannel13;
        private ushort? _DesiredChannel14;
        private ushort? _DesiredChannel15;
        private ushort? _DesiredChannel16;
        private ushort _Ch1ServOut;
        private ushort _Ch2ServOut;
        private ushort _Ch3ServOut;
        private ushort _Ch4ServOut;
        private ushort _Ch5ServOut;
        private ushort _Ch6ServOut;
        private ushort _Ch7ServOut;
        private ushort _Ch8ServOut;
        private ushort _Ch9ServOut;
        private ushort _Ch10ServOut;
        private ushort _Ch11ServOut;
        private ushort _Ch12ServOut;
        private ushort _Ch13ServOut;
        private ushort _Ch14ServOut;
        private ushort _Ch15ServOut;
        private ushort _Ch16ServOut;
        private CopterState _DesiredState;
        private float? _DesiredYaw;
        private uint? _FirmwareVersion;
        private string _FirmwareVersionText;
        private double _FlightDistance;
        private double _FlightDistance2D;
        private TimeSpan _FlightTime;
        private bool _IsCompassBadHealth;
        private bool _IsGyroBadHealth;
        private bool _IsAccelBadHealth;
        private bool _IsBarometerBadHealth;
        private float _GroundSpeed;
        private float _ClimbSpeed;
        private bool _HasSwitchedToGpsMode;
        private short _Heading;
        private ulong _HeartbeatCount;
        private bool _IsAbsolutelyConnected;
        private bool _IsCheckingConnection;
        private bool _IsConnected;
        private bool _IsEmergencyHoverActive;
        private bool _IsGpsAccurate;
        private bool _IsPairing;
        private bool _IsUnlocked;
        private double _Latitude;
        private double _Longitude;
        private bool _LowBatteryLand;
        private bool _LowBatteryReturn;
        private bool _MissionOK;
        private bool _isVerticalRtl;
        private bool _OnTheGround;
        private bool _ReturnFinished;
        private bool _ReturnLanding;
        private bool _ReturnLandingAcceptsRollPitchControl;
        private bool _IsTakingOff;
        private FlightMode _Mode;
        private string _Name;
        private float _Pitch;
        private float _Roll;
        private CopterState _State;
        private InnerMode _InnerMode;
        private string _StatusText;
        private ILocation _TakeOffPoint;
        private uint _TimebootMs;
        private string _UniqueId;
        private float _Yaw;
        private PrireRaCopterType _CopterType;
        private ApType _ApType;
        private ulong _BallCameraHeartbeatCount;
        private float _CanFlyTime;
        private float _ReturnTime;
        private float _LandTime;
        private bool _isNewFCS;
        private ArmStateType _ArmState;
        private bool _IsCoveredChannelByGCS;
        private bool _FailSafe;
        private FailSafeType _FailSafeType;
        private string gimbalversion;
        private short _MagX;
        private short _MagY;
        private short _MagZ;
        private short _MagX2;
        private short _MagY2;
        private short _MagZ2;
        private float _MagOftX;
        private float _MagOftY;
        private float _MagOftZ;
        private short _AccX;
        private short _AccY;
        private short _AccZ;
        private short _AccX2;
        private short _AccY2;
        private short _AccZ2;
        private short _NavBearing;
        private FailSafeType2 _FailSafeType2;
        private ThrottleStateType _ThrottleState;
        private FireChannelStateType _FireChannelState;
        private byte _tellcopterResult;
        private byte _filetransmodeResult;
        private byte _encapsulated_Data_Result;
        private ushort _min_packet_num;
        private ushort _max_packet_num;
        private ushort _last_max_seq;
        private byte _packet_count;
        private byte _socketinfo_check_result;
        private byte[] _seats;
        private byte _filled_seats;
        private ushort _BoardVoltage;
        private byte _I2CErrorCount;
        private byte cameralength;
        private CameraCommand _cameracommand;
        private CameraResponseType _cameraresponse;
        private CameraStatusType _camerastatus;
        private int _cameraVideoResolution;
        private int _cameraPhotoResolution;
        private long _cameraSdCardTotalSize;
        private long _cameraSdCardRemainSize;
        private bool _hasBallCamera;
        private int _GPSIndexInUsed;
        private bool _IsInSlowLoiter;
        /// <summary>
        /// The logger and the lock object are plain fields, not readonly, so they can be reassigned
        /// after construction.
        /// </summary>
        private ILogger _logger;
        private object _syncRoot;
        private ushort? _minusChannel;
        private byte _auxByte;
        private ushort _auxValue1;
        private ushort _auxValue2;
        private ushort _auxValue3;
        /// <summary>
        /// Unlike the other sensor lists below, the GPS list is not readonly and can be replaced
        /// with a new list instance.
        /// </summary>
        private List<GPS> _gpsList;
        private readonly List<Accelerometer> _accelerometers;
        private readonly List<Barometer> _barometers;
        private readonly List<Gyro> _gyros;
        private readonly List<Radar> _radars;
        private readonly List<Compass> _compasses;
        private readonly List<VisualNavigation> _visualNavigations;
        private readonly List<PMU> _pmus;
        private readonly List<PCU> _pcus;
        private readonly Engine _engine;
        private readonly PowerBattery _powerBattery;
        private readonly BMS _bms;
        protected string _copterIdTemp;
        private bool _IsGuidedInVTOL;
        private float _CurrEnginRpm;
        private float _TargEngineRpm;
        private float _moto1SpeedPercent;
        private float _moto2SpeedPercent;
        private float _moto3SpeedPercent;
        private float _moto4SpeedPercent;
        private float _moto5SpeedPercent;
        private float _moto6SpeedPercent;
        private float _moto7SpeedPercent;
        private float _moto8SpeedPercent;

        #region CommandSet Reserved
        /// <summary>
        /// Reserved command.
        /// @EN Reserved command.
        /// @CN 保留命令。
        /// </summary>
        public abstract Task SetMobileControlAsync();

        /// <summary>
        /// Reserved command.
        /// @EN Reserved command.
        /// @CN 保留命令。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetMobileControlAsync(
            ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null,
            ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null,
            float? yaw = null)
        {
            // Channels 1 to 8 and yaw are passed through, channels 9 to 28 are passed as null, and
            // per the inner method's summary a null channel keeps its current value, so this
            // overload changes only the first eight channels and yaw.
            await SetMobileControlAsyncInner(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, yaw);
        }

        /// <summary>
        /// Sends the mobile-control channels and yaw; a null channel keeps its current value.
        /// </summary>
        protected abstract Task SetMobileControlAsyncInner(ushort? ch1, ushort? ch2, ushort? ch3, ushort? ch4, ushort? ch5, ushort? ch6, ushort? ch7, ushort? ch8, ushort? ch9, ushort? ch10, ushort? ch11, ushort? ch12, ushort? ch13, ushort? ch14, ushort? ch15, ushort? ch16, ushort? ch17, ushort? ch18, ushort? ch19, ushort? ch20, ushort? ch21, ushort? ch22, ushort? ch23, ushort? ch24, ushort? ch25, ushort? ch26, ushort? ch27, ushort? ch28, float? yaw);

        /// <summary>
        /// Reserved command.
        /// @EN Reserved command.
        /// @CN 保留命令。
        /// </summary>
        public abstract Task SetChannelsAsync();

        /// <summary>
        /// Reports success as a bool and waits 2000 milliseconds by default; a caller can pass
        /// another timeout.
        /// </summary>
        internal abstract Task<bool> SetModeCoreAsync(FlightMode mode, int millisecondsTimeout = 2000);

        /// <summary>
        /// Takes a raw latitude, longitude and altitude, not an ILocation.
        /// </summary>
        protected abstract Task FlyToCoreAsync(double lat, double lng, float alt);

        /// <summary>
        /// Every one of the sixteen channels defaults to null, so a caller names only the channels
        /// it wants to set.
        /// </summary>
        public abstract Task SetChannelsAsyncInner(
ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null,
ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null,
ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null,
ushort? ch13 = null, ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null);
        #endregion




        #region CommandSet: Status
        //FlightMode->CopterState
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateStateByModeOld(FlightMode value)
        {
            // Returning early for an unchanged mode means no change notification and no state
            // update when the same mode is reported again.
            if (_Mode == value)
            {
                return;
            }
            // This test reads _Mode before it is overwritten below, so it checks the mode being
            // left, not the new one; for example, leaving Auto with _forcedState equal to the
            // CopterState cast from -98 clears the forced state, whatever the new mode is.
            if (_Mode == FlightMode.Auto || (int)_Mode == 0x025b || (int)_Mode == 0x01fe)
            {
                if (this._forcedState == (CopterState)(unchecked(0 - 98)))
                {
                    this._forcedState = null;
                }
            }
            // The field is written directly rather than through Set, so the notification is raised
            // by hand on the next line, after the new value is stored, so listeners read the new
            // mode.
            _Mode = value;
            RaisePropertyChanged(nameof(Mode));
            // While locked, only Mode is updated; State is left to UpdateAfterIsUnlockedChanged,
            // which sets it to Locked.
            if (IsUnlocked)
            {
                // When this flag ends up true, SetStateAccordingToModeOld derives State from the
                // new mode; it stays false only for Following under Guided or one of the two
                // numeric modes.
                bool needNotModifyDesiredState = false;

                switch (State)
                {
                    // Following is the only state that can survive a mode change unchanged.
                    case CopterState.Following:
                        switch (value)
                        {
                            case FlightMode.Guided:
                            // These two numeric mode values are handled exactly like Guided here:
                            // following continues and State is not re-derived.
                            case (FlightMode)515:
                            case (FlightMode)604:
                                break;
                            // Any other mode while Following stops following, and State is then
                            // derived from the new mode.
                            default:
                                // Clearing _shouldFollow before SetStateAccordingToModeOld runs
                                // means following is already switched off by the time the new
                                // state is chosen.
                                _shouldFollow = false;
                                needNotModifyDesiredState = true;
                                break;
                        }
                        break;
                    // In every state other than Following, a mode change while unlocked always
                    // re-derives State.
                    default:
                        needNotModifyDesiredState = true;
                        break;
                }
                if (needNotModifyDesiredState)
                {
                    // CopterState.Idle is passed as the second argument. Example: unlocked, State
                    // Following, new mode Guided gives no call here, so State stays Following; the
                    // same case with any other mode clears _shouldFollow and calls this.
                    SetStateAccordingToModeOld(value, CopterState.Idle);
                }

            }
        }

        //bool => CopterState
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateAfterIsUnlockedChanged(bool isUnlocked)
        {
            // Sets State from the lock flag alone, ignoring Mode: unlocking gives Idle and locking
            // gives Locked. Because UpdateStateByModeOld returns early for an unchanged mode,
            // State stays Idle after unlocking until a different mode is reported.
            State = isUnlocked ? CopterState.Idle : CopterState.Locked;
        }
        #endregion
    }
}
