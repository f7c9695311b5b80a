using System;

namespace PrireRa.Copters
{
    /// <summary>
    /// Provides extension methods for <see cref="FlightMode"/> enum.
    /// </summary>
    public static class FightModeExtensions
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
        TOY
    }
}
