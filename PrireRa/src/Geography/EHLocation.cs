namespace PrireRa.Geography
{
    /// <summary>
    /// A plain location value: latitude and longitude in degrees, altitude in metres.
    /// </summary>
    public class EHLocation : ILocation
    {
        public EHLocation()
        {
        }

        public EHLocation(ILocation location)
            : this(location.Latitude, location.Longitude, location.Altitude)
        {
        }

        public EHLocation(double latitude, double longitude, float altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Altitude { get; set; }
    }
}
