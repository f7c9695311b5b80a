/*
 * Plain settable implementation of IVisibleStatus, where Heading is derived from Yaw rather than
 * stored.
 */
namespace PrireRa.Copters
{
    using PrireRa.Geography;

    public class VisibleStatus : IVisibleStatus, ILocation, ILocation2D, IAttitude
    {
        public float Altitude { get; set; }

        public short Heading
        {
            get
            {
                // Yaw in degrees is wrapped into [0, 360) and then truncated, e.g. -90.7 becomes
                // 269.3 and then 269.
                return ((short) this.Yaw.NormalizeDirection());
            }
        }

        public string Id { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Name { get; set; }

        public float Pitch { get; set; }

        public float Roll { get; set; }

        public float Yaw { get; set; }
    }
}
