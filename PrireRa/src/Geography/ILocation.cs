/*
 * A 2D position extended with a float altitude.
 */
namespace PrireRa.Geography
{
    public interface ILocation : ILocation2D
    {
        float Altitude { get; }
    }
}
