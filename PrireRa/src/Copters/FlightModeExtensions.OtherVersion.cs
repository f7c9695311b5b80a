/*
 * Extension methods on FlightMode. GetModeString maps two modes to fixed labels and otherwise
 * returns the enum member's name. NeedGps reports false only for the five listed modes and true
 * for all others. ToAC2Mode casts the mode to PrireraCopter.ac2modes by its numeric value.
 */
using System;
using PrireRa.Protocol;

namespace PrireRa.Copters
{
    public static class FlightModeExtensions
    {
        public static string GetModeString(this FlightMode flightMode)
        {
            switch (flightMode)
            {
                case FlightMode.Stability: return "NORMAL";
                case FlightMode.Position: return "GUIDED";
                // Enum.GetName returns null for a value that has no named member, so this can
                // return null for a cast integer.
                default: return Enum.GetName(typeof(FlightMode), flightMode);
            }
        }

        public static Boolean NeedGps(this FlightMode flightMode)
        {
            switch (flightMode)
            {
                case FlightMode.Land:
                case FlightMode.None:
                case FlightMode.Stability:
                case FlightMode.AltHold:
                case FlightMode.Manual:
                    return false;
                default: return true;
            }
        }

        internal static PrireraCopter.ac2modes ToAC2Mode(this FlightMode flightMode)
        {
            return (PrireraCopter.ac2modes)flightMode;
        }
    }
}
