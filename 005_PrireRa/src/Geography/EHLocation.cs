namespace PrireRa.Geography
{
    /// <summary>
    /// A plain location value: latitude and longitude in degrees, altitude in metres.
    /// </summary>
    public class EHLocation : ILocation
    {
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
