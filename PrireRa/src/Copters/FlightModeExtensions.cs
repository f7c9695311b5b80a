using System;

namespace PrireRa.Copters
{
    /// <summary>
    /// Provides extension methods for <see cref="FlightMode"/> enum.
    /// </summary>
    public static class FlightModeExtensions
    {
		/// <summary>
		/// Gets the string representation of the flight mode.
		/// </summary>
		/// <param name="flightMode">Represented flight mode.</param>
		/// <returns>String representation of the flight mode.</returns>
        public static string GetModeString(this FlightMode flightMode)
        {
            switch (flightMode)
            {
                case FlightMode.ALT_HOLD:
                    return "ALT HOLD";
                case FlightMode.POSITION:
                    return "POS HOLD";
                default:
                    return Enum.GetName(typeof(FlightMode), flightMode);
            }
        }

		/// <summary>
		/// Gets if this flight mode requires an effective gps signal.
		/// </summary>
		/// <param name="flightMode">Specified flight mode.</param>
		/// <returns>Result.</returns>
        public static bool NeedGps(this FlightMode flightMode)
        {
            return flightMode != FlightMode.STABILIZE && flightMode != FlightMode.ACRO && flightMode != FlightMode.ALT_HOLD
                && flightMode != FlightMode.OF_LOITER && flightMode != FlightMode.TOY;
        }

        internal static PrireraCopter.ac2modes ToAC2Mode(this FlightMode flightMode)
        {
            return (PrireraCopter.ac2modes)(int)flightMode;
        }
    }

    /// <summary>
    /// Represents aircraft's flight mode.
    /// </summary>
    public enum FlightMode
    {
        /// <summary>
        /// Manual flight mode.
        /// </summary>
        STABILIZE,

        /// <summary>
        /// Acro flight mode.
        /// </summary>
        ACRO,

        /// <summary>
        /// ATL Hold.
        /// </summary>
        ALT_HOLD,

        /// <summary>
        /// Auto Flight Mode (not supported by the APM).
        /// </summary>
        AUTO,

        /// <summary>
        /// Command by remote control (in the case of the APM).
        /// </summary>
        GUIDED,

        /// <summary>
        /// POS Hold/Loiter.
        /// </summary>
        LOITER,

        /// <summary>
        /// Return to take off position.
        /// </summary>
        RTL,

        /// <summary>
        /// Circling (not supported by the APM).
        /// </summary>
        CIRCLE,

        /// <summary>
        /// POS Mode, current position is not used when entering this mode.
        /// </summary>
        POSITION,

        /// <summary>
        /// Land Mode.
        /// </summary>
        LAND,

        /// <summary>
        /// Optical Flow Loiter Mode (not supported by the APM).
        /// </summary>
        OF_LOITER,

        /// <summary>
        /// Not supported by the APM, reserved for compatibility issues.
        /// </summary>
        TOY,
        HOLD_POSITION = 100,
        临时悬停_506 = 101,
        本机位控返航_602 = 102,
        LEAVE_AREA_AND_RETURN_TRIPHASE_构架中间点及终点位置_I_II_III_ = 103,
        构架4_重起点转场_607 = 104,
        RETURN_TO_LAUNCH_ALTITUDE = 105,
        执行降落_604 = 106,
        言_继续起飞 = 107,
        TEMP_RTL_OR_RESUME_MISSION = 108,
        上升到备降高度_命令重起点或跳航点_511 = 109,
        机头朝向备降方向_521 = 110,
        航点返航_606 = 111,
        LEAVE_AREA_AND_RETURN = 112,
        位控起飞800合点_609 = 113,
        FLY_TO_LAUNCH_POSITION = 114,
        临时起飞_603 = 115,
        机载计算机模式_500 = 116,
        改变高度_512 = 117,
        起飞后上升到设置高度_605 = 118,
        Circle = 119,
        Auto = 120,
        Guided = 121,
        Emergency = 122,
        AutoMissionForced = 123,
        GPSHoldPosition = 124,
        E_LONG_FREE = 125,
        E_LONG_MANUAL = 126,
        E_LONG_FPV = 127,
        E_LONG_GUIDE = 128,
        VERTICAL_RTL = 129,
        BRAKE = 130,
        ERROR_CIRCLE = 131,
        POSITION_AUTO = 132,
        POSITION_NUDGE = 133,
        POSITION_LOITER = 134,
        POSITION_GUIDE = 135,
        CRUISE = 136,
        FBWA = 137,
        FBWB = 138,
        MANUAL = 139,
        TRAINING = 140,
        AVOID_ADSB = 141,
        INITIALISING = 142,
        QHOVER = 143,
        QLAND = 144,
        QLOITER = 145,
        QRTL = 146,
        QSTABILIZE = 147,
        GROUND_RUN = 148,
        QTAKEOFF = 149,
        HELI_ACRO = 150,
        HELI_ALT_HOLD = 151,
        HELI_AUTO = 152,
        HELI_AUTOTUNE = 153,
        HELI_AVOID_ADSB = 154,
        HELI_BRAKE = 155,
        HELI_CIRCLE = 156,
        HELI_DRIFT = 157,
        HELI_FLIP = 158,
        HELI_GUIDED = 159,
        HELI_GUIDED_NOGPS = 160,
        HELI_LAND = 161,
        HELI_LOITER = 162,
        HELI_POSHOLD = 163,
        HELI_RTL = 164,
        HELI_SPORT = 165,
        HELI_STABILIZE = 166,
        HELI_THROW = 167,
        GPS = 168,
        AUTOTUNE = 169,
        POSCTL = 170,
        ALTCTL = 171,
        STABLIZE = 172,
    }
}
