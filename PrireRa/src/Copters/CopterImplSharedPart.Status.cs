/*
 * Holds the copter's status as observable properties: firmware, connection, transfer results,
 * camera, flight telemetry, battery timers and magnetometer readings. Each property keeps its
 * value in a backing field and sends every write through the inherited Set<T>, which is given a
 * property name from StringTable.Get. Several setters use the bool that Set returns to run
 * follow-on work only when it reports true. Setters chain: IsConnected going false clears
 * FirmwareVersion, which clears FirmwareVersionText, and IsAbsolutelyConnected going false resets
 * DesiredState. IsUnlocked reads IsNewFCS, Mode and DesiredState, so those should hold their
 * current values before IsUnlocked is written.
 */
using System;
using System.Runtime.CompilerServices;
using PrireRa.Geography;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        /// <summary>
        /// Packed firmware number, or null when unknown. Only this class and subclasses can write
        /// it. Writing it also rewrites FirmwareVersionText, so the text always follows this value.
        /// </summary>
        public uint? FirmwareVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._FirmwareVersion;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // The text is rebuilt only when Set returns true, so writing the same number again
                // leaves FirmwareVersionText as it is.
                if (this.Set<uint?>(StringTable.Get(3360), ref this._FirmwareVersion, value))
                {
                    if (value.HasValue)
                    {
                        // Splits the number into three parts: value / 4096 is major, and the
                        // remainder is split into minor (rest / 256, range 0..15) and build (rest
                        // % 256, range 0..255). For example, 4660 gives major 4 660 / 4096 = 1 and
                        // rest 564, so minor = 564 / 256 = 2 and build = 564 % 256 = 52.
                        uint major = value.Value / 4096u;
                        uint rest = value.Value % 4096u;
                        uint minor = rest / 256u;
                        uint build = rest % 256u;
                        // The layout comes from StringTable entry 12418. Build is first turned
                        // into text with its own format string (entry 12444), while major and
                        // minor are passed as numbers.
                        this.FirmwareVersionText = string.Format(StringTable.Get(12418), major, minor, build.ToString(StringTable.Get(12444)));
                        // Returning here skips the null assignment below, which only runs when the
                        // version was set to null.
                        return;
                    }
                    // A null version, such as the one the IsConnected setter writes on disconnect,
                    // clears the display text as well.
                    this.FirmwareVersionText = null;
                }
            }
        }

        /// <summary>
        /// Display form of FirmwareVersion, built in that property's setter. Writing this directly
        /// from a subclass would leave it out of step with FirmwareVersion until the next version
        /// change.
        /// </summary>
        public string FirmwareVersionText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._FirmwareVersionText;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<string>(StringTable.Get(12452), ref this._FirmwareVersionText, value);
            }
        }

        /// <summary>
        /// Chooses which branch the IsUnlocked setter takes when it maps unlock changes to State.
        /// Its value should be correct before IsUnlocked is written.
        /// </summary>
        public bool IsNewFCS
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._isNewFCS;
            }
             [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<bool>(StringTable.Get(12494), ref this._isNewFCS, value);
            }
        }

        /// <summary>
        /// Raw byte result with a public setter and no checks, so any byte value is stored and
        /// raised as is. The other *_Result properties below follow the same pattern.
        /// </summary>
        public byte Tellcopter_Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._tellcopterResult;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12514), ref this._tellcopterResult, value);
            }
        }

        public byte Filetransmode_Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._filetransmodeResult;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12552), ref this._filetransmodeResult, value);
            }
        }

        public byte Encapsulated_Data_Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._encapsulated_Data_Result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12596), ref this._encapsulated_Data_Result, value);
            }
        }

        /// <summary>
        /// Min_Packet_Num, Max_Packet_Num and Last_Max_Seq are separate ushort fields. Nothing in
        /// these setters orders them against each other or against Packet_Count.
        /// </summary>
        public ushort Min_Packet_Num
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._min_packet_num;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<ushort>(StringTable.Get(12648), ref this._min_packet_num, value);
            }
        }

        public ushort Max_Packet_Num
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._max_packet_num;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<ushort>(StringTable.Get(12680), ref this._max_packet_num, value);
            }
        }

        public ushort Last_Max_Seq
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._last_max_seq;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<ushort>(StringTable.Get(12712), ref this._last_max_seq, value);
            }
        }

        /// <summary>
        /// A single byte that is stored as given, with no limit applied.
        /// </summary>
        public byte Packet_Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._packet_count;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12740), ref this._packet_count, value);
            }
        }

        public byte SocketInfo_Check_Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._socketinfo_check_result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12768), ref this._socketinfo_check_result, value);
            }
        }

        /// <summary>
        /// Only assigning a new array goes through Set. Changing elements of the returned array in
        /// place calls no setter, so no change goes through Set for it.
        /// </summary>
        public byte[] Seats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._seats;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte[]>(StringTable.Get(12818), ref this._seats, value);
            }
        }
        /// <summary>
        /// Stored separately from Seats. Nothing here keeps this count in step with the contents of
        /// that array.
        /// </summary>
        public byte Filled_Seats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._filled_seats;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12832), ref this._filled_seats, value);
            }
        }

        /// <summary>
        /// Raw unsigned reading with a public setter. The units are not set by this code.
        /// </summary>
        public ushort BoardVoltage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._BoardVoltage;
            }
             [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<ushort>(StringTable.Get(12860), ref this._BoardVoltage, value);
            }
        }

        public byte I2CErrorCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._I2CErrorCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12888), ref this._I2CErrorCount, value);
            }
        }

        public byte CameraLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.cameralength;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<byte>(StringTable.Get(12918), ref this.cameralength, value);
            }
        }

        /// <summary>
        /// CameraCommand, CameraResponse and CameraStatus are enum-typed fields. Any value of their
        /// type is accepted with no transition checks.
        /// </summary>
        public CameraCommand CameraCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameracommand;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<CameraCommand>(StringTable.Get(12946), ref this._cameracommand, value);
            }
        }

        public CameraResponseType CameraResponse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameraresponse;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<CameraResponseType>(StringTable.Get(12976), ref this._cameraresponse, value);
            }
        }

        public CameraStatusType CameraStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._camerastatus;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<CameraStatusType>(StringTable.Get(13008), ref this._camerastatus, value);
            }
        }

        public int CameraVideoResolution
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameraVideoResolution;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Calls base.Set instead of this.Set, so the EHObservableObject method is called
                // even if a subclass overrides Set. Several other properties below do the same.
                base.Set<int>(StringTable.Get(13036), ref this._cameraVideoResolution, value);
            }
        }

        public int CameraPhotoResolution
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameraPhotoResolution;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<int>(StringTable.Get(13082), ref this._cameraPhotoResolution, value);
            }
        }
        /// <summary>
        /// Total and remaining sizes are separate long fields. Nothing here enforces that the
        /// remaining size is no larger than the total.
        /// </summary>
        public long CameraSdCardTotalSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameraSdCardTotalSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<long>(StringTable.Get(13128), ref this._cameraSdCardTotalSize, value);
            }
        }
        public long CameraSdCardRemainSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._cameraSdCardRemainSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<long>(StringTable.Get(13174), ref this._cameraSdCardRemainSize, value);
            }
        }

        /// <summary>
        /// Public flag with no follow-on logic in its setter.
        /// </summary>
        public bool HasBallCamera
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._hasBallCamera;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13222), ref this._hasBallCamera, value);
            }
        }

        /// <summary>
        /// May be null. The setter stores whatever string it is given.
        /// </summary>
        public string GimbalVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.gimbalversion;
            }
             [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<string>(StringTable.Get(13252), ref this.gimbalversion, value);
            }
        }

        /// <summary>
        /// Only this class and subclasses can write this value. It is stored separately from
        /// FlightDistance2D, and neither is computed from the other here.
        /// </summary>
        public double FlightDistance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._FlightDistance;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<double>(StringTable.Get(13282), ref this._FlightDistance, value);
            }
        }

        public double FlightDistance2D
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._FlightDistance2D;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<double>(StringTable.Get(13314), ref this._FlightDistance2D, value);
            }
        }

        /// <summary>
        /// Backed by _FlightTime. Only this class and subclasses can write it.
        /// </summary>
        public TimeSpan FlightTimeSpan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._FlightTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<TimeSpan>(StringTable.Get(13350), ref this._FlightTime, value);
            }
        }

        /// <summary>
        /// Ground speed as a float, writable only by this class and subclasses.
        /// </summary>
        public float GroundSpeed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._GroundSpeed;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<float>(StringTable.Get(13382), ref this._GroundSpeed, value);
            }
        }

        /// <summary>
        /// A plain flag with a protected setter. Nothing here clears it again once it is set.
        /// </summary>
        public bool HasSwitchedToGpsMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._HasSwitchedToGpsMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<bool>(StringTable.Get(13408), ref this._HasSwitchedToGpsMode, value);
            }
        }


        /// <summary>
        /// A signed 16-bit value with a protected setter and no range wrapping applied here.
        /// </summary>
        public short Heading
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Heading;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<short>(StringTable.Get(13452), ref this._Heading, value);
            }
        }

        /// <summary>
        /// Count kept as a ulong. Callers write the new total, because the setter stores the value
        /// rather than adding to it.
        /// </summary>
        public ulong HeartbeatCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._HeartbeatCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<ulong>(StringTable.Get(13470), ref this._HeartbeatCount, value);
            }
        }

        /// <summary>
        /// Only a change to false has a side effect: it resets DesiredState to CopterState.None.
        /// Writing false again while the flag is already false does not reset DesiredState a second
        /// time, and a change to true does nothing extra.
        /// </summary>
        public bool IsAbsolutelyConnected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsAbsolutelyConnected;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                if (this.Set<bool>(StringTable.Get(13502), ref this._IsAbsolutelyConnected, value) && !value)
                {
                    this.DesiredState = CopterState.None;
                }
            }
        }

        /// <summary>
        /// The only connection flag here with a public setter. It triggers nothing else.
        /// </summary>
        public bool IsCheckingConnection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsCheckingConnection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13548), ref this._IsCheckingConnection, value);
            }
        }

        /// <summary>
        /// A change to false clears FirmwareVersion, which in turn sets FirmwareVersionText to
        /// null. Reconnecting does not restore the version, so it stays null until it is written
        /// again.
        /// </summary>
        public bool IsConnected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsConnected;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // After Set, the field already holds value, so testing !this._IsConnected here
                // works the same as testing !value.
                if (this.Set<bool>(StringTable.Get(13592), ref this._IsConnected, value) && !this._IsConnected)
                {
                    this.FirmwareVersion = null;
                }
            }
        }

        public bool IsEmergencyHoverActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsEmergencyHoverActive;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<bool>(StringTable.Get(13618), ref this._IsEmergencyHoverActive, value);
            }
        }

        /// <summary>
        /// Flags with protected setters and no follow-on logic.
        /// </summary>
        public bool IsGpsAccurate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsGpsAccurate;
            }
             [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<bool>(StringTable.Get(13666), ref this._IsGpsAccurate, value);
            }
        }

        public bool IsPairing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsPairing;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.Set<bool>(StringTable.Get(13696), ref this._IsPairing, value);
            }
        }

        /// <summary>
        /// Maps unlock changes onto the copter State. The first block runs only when Set returns
        /// true. The second block, for new FCS, runs on every write of false, even when nothing
        /// changed. With old FCS, every reported change, in either direction, goes to
        /// UpdateAfterIsUnlockedChanged.
        /// </summary>
        public bool IsUnlocked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsUnlocked;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                if (this.Set<bool>(StringTable.Get(13718), ref this._IsUnlocked, value))
                {
                    // New-FCS path on a reported change: only unlocking is handled here. Locking
                    // is handled by the block below, which runs whether or not Set returned true.
                    if (this.IsNewFCS)
                    {
                        if (value == true)
                        {
                            // A pending manual air takeoff is applied straight to State. Otherwise
                            // State is derived from the current Mode through
                            // SetStateAccordingToModeNew, so Mode should already be current when
                            // unlock is written.
                            if (this.DesiredState == CopterState.ManualAirTakeoff)
                            {
                                this.State = CopterState.ManualAirTakeoff;
                            }
                            else
                            {
                                this.SetStateAccordingToModeNew(this.Mode);
                            }
                        }
                    }
                    else
                    {
                        this.UpdateAfterIsUnlockedChanged(value);
                    }
                }
                // Outside the change check, so with new FCS each write of false forces State
                // again. For example, with Mode Emergency, writing false twice sets State to
                // Emergency both times, replacing whatever State was set to in between.
                if (this.IsNewFCS)
                {
                    if(value == false)
                    {
                        CopterState dstate;
                        // Only FlightMode.Emergency keeps State at Emergency while locked. Every
                        // other mode sets it to Stop.
                        if (this.Mode == FlightMode.Emergency)
                        {
                            dstate = CopterState.Emergency;
                        }
                        else
                        {
                            dstate = CopterState.Stop;
                        }
                        this.State = dstate;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates, writable only by this class and subclasses. Latitude and Longitude are
        /// stored separately, so a reader between the two writes can see one new value and one old
        /// one.
        /// </summary>
        public double Latitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Latitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<double>(StringTable.Get(13742), ref this._Latitude, value);
            }
        }

        public double Longitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Longitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.Set<double>(StringTable.Get(13762), ref this._Longitude, value);
            }
        }

        /// <summary>
        /// LowBatteryLand and LowBatteryReturn are separate public flags. Nothing here makes them
        /// exclusive or connects them to State.
        /// </summary>
        public bool LowBatteryLand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._LowBatteryLand;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13784), ref this._LowBatteryLand, value);
            }
        }

        public bool LowBatteryReturn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._LowBatteryReturn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13816), ref this._LowBatteryReturn, value);
            }
        }

        /// <summary>
        /// CanFlyTime, ReturnTime and LandTime are floats set from outside. They are not compared
        /// with each other or computed here.
        /// </summary>
        public float CanFlyTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._CanFlyTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<float>(StringTable.Get(13852), ref this._CanFlyTime, value);
            }
        }

        public float ReturnTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._ReturnTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<float>(StringTable.Get(13876), ref this._ReturnTime, value);
            }
        }

        public float LandTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._LandTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<float>(StringTable.Get(13900), ref this._LandTime, value);
            }
        }

        /// <summary>
        /// Public flag with no follow-on logic.
        /// </summary>
        public bool MissionOK
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MissionOK;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13920), ref this._MissionOK, value);
            }
        }

        /// <summary>
        /// OnTheGround and IsTakingOff are separate public flags. Nothing here stops both from
        /// being true at once.
        /// </summary>
        public bool OnTheGround
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._OnTheGround;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13942), ref this._OnTheGround, value);
            }
        }

        public bool IsTakingOff
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._IsTakingOff;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13968), ref this._IsTakingOff, value);
            }
        }

        /// <summary>
        /// ReturnFinished, ReturnLanding and ReturnLandingAcceptsRollPitchControl are stored
        /// separately, and setting one does not change the others.
        /// </summary>
        public bool ReturnFinished
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._ReturnFinished;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(13994), ref this._ReturnFinished, value);
            }
        }

        public bool ReturnLanding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._ReturnLanding;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(14026), ref this._ReturnLanding, value);
            }
        }

        public bool ReturnLandingAcceptsRollPitchControl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._ReturnLandingAcceptsRollPitchControl;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<bool>(StringTable.Get(14056), ref this._ReturnLandingAcceptsRollPitchControl, value);
            }
        }

        /// <summary>
        /// Raw signed 16-bit magnetometer axis. MagX, MagY and MagZ are written one at a time, so a
        /// reader can see a mix of old and new axes.
        /// </summary>
        public short MagX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MagX;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<short>(StringTable.Get(14132), ref this._MagX, value);
            }
        }

        public short MagY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MagY;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<short>(StringTable.Get(14144), ref this._MagY, value);
            }
        }

        public short MagZ
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MagZ;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<short>(StringTable.Get(14156), ref this._MagZ, value);
            }
        }
        /// <summary>
        /// MagX2 and MagY2 are stored apart from MagX and MagY. Nothing here combines the two sets
        /// of readings.
        /// </summary>
        public short MagX2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MagX2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<short>(StringTable.Get(14168), ref this._MagX2, value);
            }
        }
        public short MagY2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._MagY2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.Set<short>(StringTable.Get(14182), ref this._MagY2, value);
            }
        }
    }
}
