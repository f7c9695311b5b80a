/*
 * Event data reporting which of five sensors are in bad health: GPS, gyroscope, accelerometer,
 * compass and barometer. Each flag is true when its sensor is reported unhealthy, and all are
 * fixed at construction. The constructor takes GPS first, which differs from the property order,
 * so pass arguments with care.
 */
namespace PrireRa.Copters
{
    using System;

    public class SystemStatusReceivedEventArgs : EventArgs
    {
        public SystemStatusReceivedEventArgs(bool gpsBadHealth, bool gyroBadHealth, bool accelBadHealth, bool compassBadHealth, bool barometerBadHealth)
        {
            GpsBadHealth = gpsBadHealth;
            GyroBadHealth = gyroBadHealth;
            AccelBadHealth = accelBadHealth;
            CompassBadHealth = compassBadHealth;
            BarometerBadHealth = barometerBadHealth;
        }

        public bool AccelBadHealth { get; private set; }

        public bool BarometerBadHealth { get; private set; }

        public bool CompassBadHealth { get; private set; }

        public bool GpsBadHealth { get; private set; }

        public bool GyroBadHealth { get; private set; }
    }
}
