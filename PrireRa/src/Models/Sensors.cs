/*
 * Plain settable state for the copter's sensors. The GPS type holds fix, satellite, dilution,
 * elevation, accuracy and three signal-strength values. Six other sensor kinds hold only an
 * installed flag and a bad-health flag. No type here checks or derives anything; each property
 * keeps whatever a caller last assigned.
 */
using PrireRa.Copters;

namespace PrireRa.Models
{
    /// <summary>
    /// A GPS receiver of the copter.
    /// </summary>
    public class GPS
    {
        public bool IsInstalled { get; set; }
        public bool IsInUsed { get; set; }
        public bool IsBadHealthy { get; set; }
        public byte SatCount { get; set; }
        public GpsFixType GpsFixType { get; set; }
        public float GpsHdop { get; set; }
        public float Elevation { get; set; }
        public float HorizontalAccuracy { get; set; }
        public float VerticalAccuracy { get; set; }
        /// <summary>
        /// CNOValue1 to CNOValue3 are three separate bytes that line up with the three-byte cno
        /// array of mavlink_prirera_gps_accuracy_t, whose hacc and vacc correspond to
        /// HorizontalAccuracy and VerticalAccuracy.
        /// </summary>
        public byte CNOValue1 { get; set; }
        public byte CNOValue2 { get; set; }
        public byte CNOValue3 { get; set; }
    }

    public class Accelerometer
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }

    public class Barometer
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }

    public class Gyro
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }

    public class Compass
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }

    public class Radar
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }

    public class VisualNavigation
    {
        public bool IsInstalled { get; set; }
        public bool IsBadHealthy { get; set; }
    }
}
