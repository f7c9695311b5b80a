/*
 * A latitude and longitude pair, in degrees as GeographyUtils treats them.
 */
namespace PrireRa.Geography
{
    public interface ILocation2D
    {
        double Latitude { get; }
        double Longitude { get; }
    }
}
