namespace PrireRa.Models
{
    /// <summary>
    /// A GPS receiver of the copter.
    /// </summary>
    public class GPS
    {
        public bool IsInstalled { get; set; }

        public bool IsInUsed { get; set; }
    }

    public class Accelerometer
    {
        public bool IsInstalled { get; set; }
    }

    public class Barometer
    {
        public bool IsInstalled { get; set; }
    }

    public class Gyro
    {
        public bool IsInstalled { get; set; }
    }

    public class Compass
    {
        public bool IsInstalled { get; set; }
    }

    public class Radar
    {
    }

    public class VisualNavigation
    {
    }
}
