/*
 * Holds the copter's observable telemetry and command values: airspeed, climb speed, altitude,
 * eight channel values, sixteen servo outputs, sixteen desired channel values, and desired state
 * and yaw. Most setters go through the base Set helper with the property name, and a few use its
 * bool result to decide whether follow-up work runs. Telemetry and output properties have
 * protected setters, so only this class and derived classes write them. Desired values have public
 * setters, and every desired channel setter and the DesiredYaw setter ignore writes while
 * IsEmergencyHoverActive is true. Changing IsVerticalRtl or DesiredChannel3 re-derives State from
 * Mode, and the FlightMode-to-CopterState mapping in this file is used when IsNewFCS is false.
 */
using System.Runtime.CompilerServices;
using PrireRa.Geography;
using PrireRa.Logging;
using PrireRa.Models;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        #region Private Methods

        /// <summary>
        /// Derives State from a FlightMode by grouping several modes onto one state. For example,
        /// FlightMode.LEAVE_AREA_AND_RETURN and FlightMode.位控起飞800合点_609 both give
        /// CopterState.位控起飞800合点_609. It writes nothing except State. The DesiredChannel3 setter
        /// calls it without a defaultState, so there a mode absent from the switch leaves the
        /// current State as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetStateAccordingToModeOld(FlightMode value, CopterState? defaultState = null)
        {
            // Labels fall through in groups, and each group ends in a single State assignment and
            // a break. To add a mode to an existing group, add a case label above that group's
            // shared assignment.
            switch (value)
            {
                // Three modes end on the same state. Tracing HOLD_POSITION, or either of the two
                // labels below it, gives State = CopterState.本机位控返航_602.
                case FlightMode.HOLD_POSITION:
                case FlightMode.临时悬停_506:
                case FlightMode.本机位控返航_602:
                    State = CopterState.本机位控返航_602;
                    break;

                // LAND is the only label in this group, so it maps one to one.
                case FlightMode.LAND:
                    State = CopterState.LAND;
                    break;

                // Both labels end on CopterState.构架4_重起点转场_607, which is a different state from
                // the one chosen for plain LEAVE_AREA_AND_RETURN further down.
                case FlightMode.LEAVE_AREA_AND_RETURN_TRIPHASE_构架中间点及终点位置_I_II_III_:
                case FlightMode.构架4_重起点转场_607:
                    State = CopterState.构架4_重起点转场_607;
                    break;

                // RETURN_TO_LAUNCH_ALTITUDE and 执行降落_604 share CopterState.执行降落_604.
                case FlightMode.RETURN_TO_LAUNCH_ALTITUDE:
                case FlightMode.执行降落_604:
                    State = CopterState.执行降落_604;
                    break;

                // The pairing is decided only by the case labels, not by matching numeric
                // suffixes. This mode gives CopterState.起飞中_605, while FlightMode.起飞后上升到设置高度_605
                // below gives CopterState.改高度飞行_512.
                case FlightMode.言_继续起飞:
                    State = CopterState.起飞中_605;
                    break;

                // Four modes share CopterState.航点返航_606, which is the largest group in the switch.
                case FlightMode.TEMP_RTL_OR_RESUME_MISSION:
                case FlightMode.上升到备降高度_命令重起点或跳航点_511:
                case FlightMode.机头朝向备降方向_521:
                case FlightMode.航点返航_606:
                    State = CopterState.航点返航_606;
                    break;

                case FlightMode.LEAVE_AREA_AND_RETURN:
                case FlightMode.位控起飞800合点_609:
                    State = CopterState.位控起飞800合点_609;
                    break;

                // FLY_TO_LAUNCH_POSITION and 临时起飞_603 both give CopterState.临时起飞_603.
                case FlightMode.FLY_TO_LAUNCH_POSITION:
                case FlightMode.临时起飞_603:
                    State = CopterState.临时起飞_603;
                    break;

                // This is the state the DesiredChannel3 setter checks on its IsNewFCS false path.
                // If Mode is also 机载计算机模式_500 there, re-derivation writes the same state back.
                case FlightMode.机载计算机模式_500:
                    State = CopterState.机载计算机模式_500;
                    break;

                // Both labels collapse onto CopterState.改高度飞行_512.
                case FlightMode.改变高度_512:
                case FlightMode.起飞后上升到设置高度_605:
                    State = CopterState.改高度飞行_512;
                    break;

                // Without a defaultState, an unlisted mode keeps State unchanged. With one, for
                // example defaultState = CopterState.LAND and an unlisted mode, State becomes
                // LAND.
                default:
                    if (defaultState != null)
                        State = defaultState.Value;
                    break;
            }
        }
        #endregion


        /// <summary>
        /// 记录日志
        /// </summary>
        public ILogger Logger { protected get => yc; set => yc = value; }


        /// <summary>
        /// 自由数据，应用程序可借此关联应用程序数据
        /// </summary>
        public object Tag { get => yd; set => yd = value; }


        /// <summary>
        /// 空速
        /// </summary>
        public float AirSpeed
        {
            // This is a plain read of the backing field. The protected setter means only this
            // class and derived classes update airspeed, always through Set with the property
            // name.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _AirSpeed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(AirSpeed), ref _AirSpeed, value);
        }

        /// <summary>
        /// 爬升速度
        /// </summary>
        public float ClimbSpeed
        {
            // Follows the same pattern as AirSpeed: public read, and protected write through Set.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _ClimbSpeed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(ClimbSpeed), ref _ClimbSpeed, value);
        }

        /// <summary>
        /// 头像来源
        /// </summary>
        public IAvatarSource AvatarSource
        {
            // Holds an IAvatarSource reference. No null check is made here, so a null assignment
            // is handed straight to Set.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _avatarSource;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(AvatarSource), ref _avatarSource, value);
        }
        /// <summary>
        /// 高度
        /// </summary>
        public float Altitude
        {
            // Only derived classes write this value, and the setter runs nothing beyond Set.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Altitude;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Altitude), ref _Altitude, value);
        }

        /// <summary>
        /// 用于指示是否是竖直返航
        /// </summary>
        public bool IsVerticalRtl
        {
            // Reads the flag directly. The setter below is the only place in this file that writes
            // it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _isVerticalRtl;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                // The bool result of Set gates the follow-up. Assigning the value the flag already
                // holds therefore does not re-derive the state.
                if (Set(nameof(IsVerticalRtl), ref _isVerticalRtl, value))
                {
                    // Uses SetStateAccordingToModeNew with the current Mode, not the mapping
                    // defined in this file, and does so whatever IsNewFCS is.
                    SetStateAccordingToModeNew(Mode);
                }
            }
        }

        /// <summary>
        /// 是否可以起飞
        /// </summary>
        public bool CanTakeOff
        {
            // Unlike the telemetry properties around it, both accessors are public, so code
            // outside the class hierarchy may set this flag.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _CanTakeOff;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Set(nameof(CanTakeOff), ref _CanTakeOff, value);
        }

        /// <summary>
        /// 遥控通道1值
        /// </summary>
        public ushort Channel1
        {
            // Channel1 to Channel8 are read-only to outside code. They are separate from
            // DesiredChannel1 to DesiredChannel16, which have public setters and an
            // emergency-hover gate.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel1;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel1), ref _Channel1, value);
        }
        /// <summary>
        /// 遥控通道2值
        /// </summary>
        public ushort Channel2
        {
            // Same protected-write pattern as Channel1, with no gate or side effect.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel2;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel2), ref _Channel2, value);
        }
        /// <summary>
        /// 遥控通道3值
        /// </summary>
        public ushort Channel3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel3;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel3), ref _Channel3, value);
        }
        /// <summary>
        /// 遥控通道4值
        /// </summary>
        public ushort Channel4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel4;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel4), ref _Channel4, value);
        }
        /// <summary>
        /// 遥控通道5值
        /// </summary>
        public ushort Channel5
        {
            // Channel5 follows the same pattern. Only the backing field differs from one channel
            // property to the next.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel5;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel5), ref _Channel5, value);
        }
        /// <summary>
        /// 遥控通道6值
        /// </summary>
        public ushort Channel6
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel6;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel6), ref _Channel6, value);
        }
        /// <summary>
        /// 遥控通道7值
        /// </summary>
        public ushort Channel7
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel7;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel7), ref _Channel7, value);
        }
        /// <summary>
        /// 遥控通道8值
        /// </summary>
        public ushort Channel8
        {
            // This is the last of the channel properties here. There is no Channel9, whereas the
            // desired and servo output values run to 16.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Channel8;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Channel8), ref _Channel8, value);
        }


        /// <summary>
        /// 当前执行的任务序号
        /// </summary>
        public ushort CurrentMissionSeq
        {
            // As a ushort it holds 0 to 65535. The setter is public and does no range check.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _CurrentMissionSeq;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Set(nameof(CurrentMissionSeq), ref _CurrentMissionSeq, value);
        }


        /// <summary>
        /// 期望的遥控通道1控制下发值。
        /// </summary>
        public ushort? DesiredChannel1
        {
            // The type is nullable, so null is a storable desired value distinct from 0.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel1;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // While IsEmergencyHoverActive is true the assignment is silently ignored. The
                // field keeps its previous value, Set is not called, and no error is raised.
                if (!IsEmergencyHoverActive)
                {
                    // The result of Set is discarded here. Only DesiredChannel3 acts on it.
                    Set(nameof(DesiredChannel1), ref _DesiredChannel1, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道2控制下发值。
        /// </summary>
        public ushort? DesiredChannel2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel2;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // This is the same gate as DesiredChannel1. A write made during emergency hover is
                // lost, not stored for later, so a caller must assign it again once the gate
                // clears.
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel2), ref _DesiredChannel2, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道3控制下发值。
        /// </summary>
        public ushort? DesiredChannel3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel3;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The same emergency-hover gate. The state is re-derived from Mode only when Set
                // reports a real change, so assigning the same value again triggers no mode
                // remapping.
                if (!IsEmergencyHoverActive && Set(nameof(DesiredChannel3), ref _DesiredChannel3, value))
                {
                    // The branch taken depends on IsNewFCS. Each branch acts only when State
                    // currently equals one specific state.
                    if (IsNewFCS)
                    {
                        // On this path, re-derivation happens only from 小机头飞行_103. In any other
                        // state a channel 3 change leaves State alone.
                        if (State == CopterState.小机头飞行_103)
                        {
                            SetStateAccordingToModeNew(Mode);
                        }
                    }
                    else
                    {
                        // On this path the check is for 机载计算机模式_500. For example, with State
                        // 机载计算机模式_500 and Mode LAND, a real change to channel 3 sets State to
                        // CopterState.LAND.
                        if (State == CopterState.机载计算机模式_500)
                        {
                            // No defaultState is passed. If Mode is not one of the switch labels,
                            // State stays 机载计算机模式_500.
                            SetStateAccordingToModeOld(Mode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道4控制下发值。
        /// </summary>
        public ushort? DesiredChannel4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel4;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // From here on the desired channel setters have no follow-up logic. Each stops at
                // Set once the gate passes.
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel4), ref _DesiredChannel4, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道5控制下发值。
        /// </summary>
        public ushort? DesiredChannel5
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel5;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel5), ref _DesiredChannel5, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道6控制下发值。
        /// </summary>
        public ushort? DesiredChannel6
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel6;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel6), ref _DesiredChannel6, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道7控制下发值。
        /// </summary>
        public ushort? DesiredChannel7
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel7;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel7), ref _DesiredChannel7, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道8控制下发值。
        /// </summary>
        public ushort? DesiredChannel8
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel8;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Like every desired channel, both null and a number pass through when the gate is
                // open.
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel8), ref _DesiredChannel8, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道9控制下发值。
        /// </summary>
        public ushort? DesiredChannel9
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel9;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel9), ref _DesiredChannel9, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道10控制下发值。
        /// </summary>
        public ushort? DesiredChannel10
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel10;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel10), ref _DesiredChannel10, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道11控制下发值。
        /// </summary>
        public ushort? DesiredChannel11
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel11;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel11), ref _DesiredChannel11, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道12控制下发值。
        /// </summary>
        public ushort? DesiredChannel12
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel12;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The same gate applies to all sixteen desired channels. A new desired channel
                // added alongside them would need it too to behave the same way.
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel12), ref _DesiredChannel12, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道13控制下发值。
        /// </summary>
        public ushort? DesiredChannel13
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel13;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel13), ref _DesiredChannel13, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道14控制下发值。
        /// </summary>
        public ushort? DesiredChannel14
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel14;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel14), ref _DesiredChannel14, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道15控制下发值。
        /// </summary>
        public ushort? DesiredChannel15
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel15;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel15), ref _DesiredChannel15, value);
                }
            }
        }
        /// <summary>
        /// 期望的遥控通道16控制下发值。
        /// </summary>
        public ushort? DesiredChannel16
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredChannel16;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // DesiredChannel16 ends the set, with the same gate and no side effect.
                if (!IsEmergencyHoverActive)
                {
                    Set(nameof(DesiredChannel16), ref _DesiredChannel16, value);
                }
            }
        }


        /// <summary>
        /// 通道1输出值。
        /// </summary>
        public ushort Ch1ServOut
        {
            // Ch1ServOut to Ch16ServOut use public read and protected write with no
            // emergency-hover gate, so derived classes keep updating them while
            // IsEmergencyHoverActive is true.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch1ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch1ServOut), ref _Ch1ServOut, value);
        }
        /// <summary>
        /// 通道2输出值。
        /// </summary>
        public ushort Ch2ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch2ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch2ServOut), ref _Ch2ServOut, value);
        }
        /// <summary>
        /// 通道3输出值。
        /// </summary>
        public ushort Ch3ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch3ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch3ServOut), ref _Ch3ServOut, value);
        }
        /// <summary>
        /// 通道4输出值。
        /// </summary>
        public ushort Ch4ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch4ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch4ServOut), ref _Ch4ServOut, value);
        }
        /// <summary>
        /// 通道5输出值。
        /// </summary>
        public ushort Ch5ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch5ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch5ServOut), ref _Ch5ServOut, value);
        }
        /// <summary>
        /// 通道6输出值。
        /// </summary>
        public ushort Ch6ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch6ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch6ServOut), ref _Ch6ServOut, value);
        }
        /// <summary>
        /// 通道7输出值。
        /// </summary>
        public ushort Ch7ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch7ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch7ServOut), ref _Ch7ServOut, value);
        }
        /// <summary>
        /// 通道8输出值。
        /// </summary>
        public ushort Ch8ServOut
        {
            // Ch8ServOut follows the same pattern. The servo outputs extend past the eight Channel
            // values up to sixteen.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch8ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch8ServOut), ref _Ch8ServOut, value);
        }
        /// <summary>
        /// 通道9输出值。
        /// </summary>
        public ushort Ch9ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch9ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch9ServOut), ref _Ch9ServOut, value);
        }
        /// <summary>
        /// 通道10输出值。
        /// </summary>
        public ushort Ch10ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch10ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch10ServOut), ref _Ch10ServOut, value);
        }
        /// <summary>
        /// 通道11输出值。
        /// </summary>
        public ushort Ch11ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch11ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch11ServOut), ref _Ch11ServOut, value);
        }
        /// <summary>
        /// 通道12输出值。
        /// </summary>
        public ushort Ch12ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch12ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch12ServOut), ref _Ch12ServOut, value);
        }
        /// <summary>
        /// 通道13输出值。
        /// </summary>
        public ushort Ch13ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch13ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch13ServOut), ref _Ch13ServOut, value);
        }
        /// <summary>
        /// 通道14输出值。
        /// </summary>
        public ushort Ch14ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch14ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch14ServOut), ref _Ch14ServOut, value);
        }
        /// <summary>
        /// 通道15输出值。
        /// </summary>
        public ushort Ch15ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch15ServOut;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch15ServOut), ref _Ch15ServOut, value);
        }
        /// <summary>
        /// 通道16输出值。
        /// </summary>
        public ushort Ch16ServOut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Ch16ServOut;
            // Ch16ServOut is the last servo output and is written the same way as the others.
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => Set(nameof(Ch16ServOut), ref _Ch16ServOut, value);
        }


        /// <summary>
        /// 期望的飞机状态。
        /// </summary>
        public CopterState DesiredState
        {
            // The setter is public and has no emergency-hover gate and no state re-derivation.
            // Assigning it does not write State.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredState;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Set(nameof(DesiredState), ref _DesiredState, value);
        }
        /// <summary>
        /// 期望的机头朝向。
        /// </summary>
        public float? DesiredYaw
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _DesiredYaw;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The first gate is the same emergency-hover check used by the desired channels.
                if (!IsEmergencyHoverActive)
                {
                    // Writes are ignored only when State is 始终朝前模式_高级模式_20 and
                    // _followKeepFacingTarget is true together. In that state with the flag false,
                    // or in any other state, the yaw is stored.
                    if (State != CopterState.始终朝前模式_高级模式_20 || !_followKeepFacingTarget)
                    {
                        // The type is nullable, so once both gates pass, null is stored as readily
                        // as an angle.
                        Set(nameof(DesiredYaw), ref _DesiredYaw, value);
                    }
                }
            }
        }
    }
}
