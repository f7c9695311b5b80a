/*
 * Quality levels of a GPS position, ordered so that IsOk can compare numerically.
 */
namespace PrireRa.Copters
{
    public enum GpsFixType : byte
    {
        DgpsFix = 5,
        DgpsFloat = 4,
        Fix2D = 2,
        Fix3D = 3,
        NoFix = 0
    }
}
