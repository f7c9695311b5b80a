/*
 * Converts raw bytes to GpsFixType and tests whether a reading reaches Fix3D quality.
 */
namespace PrireRa.Copters
{
    public static class GpsFixTypeRelatedExtensions
    {
        public static bool IsOk(this GpsFixType fixType)
        {
            return (fixType >= GpsFixType.Fix3D);
        }

        public static GpsFixType ToGpsFixType(this byte value)
        {
            // Byte 1 has no named member, so it becomes NoFix.
            if (value == 1)
            {
                return GpsFixType.NoFix;
            }
            return (GpsFixType) value;
        }
    }
}
