/*
 * Extension methods that let location objects call the GeographyUtils calculations directly, with
 * either another location or raw coordinates as the second point. Results keep GeographyUtils'
 * units: distances in metres and directions in radians from 0 to 2π.
 */
namespace PrireRa.Geography
{
    using System;

    public static class LocationExtensions
    {
        public static double CalcDirection2D(this ILocation2D l1, ILocation2D l2)
        {
            return GeographyUtils.CalcDirection2D(l1.Latitude, l1.Longitude, l2.Latitude, l2.Longitude);
        }

        public static double CalcDirection2D(this ILocation2D l1, double lat2, double lng2)
        {
            return GeographyUtils.CalcDirection2D(l1.Latitude, l1.Longitude, lat2, lng2);
        }

        public static double CalcDistance(this ILocation l1, ILocation l2)
        {
            return GeographyUtils.CalcDistance(l1, l2);
        }

        public static double CalcDistance(this ILocation l1, double lat2, double lng2, double alt2)
        {
            return GeographyUtils.CalcDistance(l1.Latitude, l1.Longitude, l1.Altitude, lat2, lng2, alt2);
        }

        public static double CalcDistance2D(this ILocation2D l1, ILocation2D l2)
        {
            return GeographyUtils.CalcDistance2D(l1, l2);
        }

        public static double CalcDistance2D(this ILocation2D l1, double lat2, double lng2)
        {
            return GeographyUtils.CalcDistance2D(l1.Latitude, l1.Longitude, lat2, lng2);
        }

        /// <summary>
        /// Binds for receivers typed as ILocation2D. A receiver typed as ILocation binds to the
        /// more specific overload below, which keeps altitude instead of setting it to 0.
        /// </summary>
        public static ILocation2D CalcLatLngSomeMetersAway2D(this ILocation2D loc1, float directionDegrees, float distance)
        {
            return GeographyUtils.CalcLatLngSomeMetersAway2D(loc1, directionDegrees, distance);
        }

        public static ILocation CalcLatLngSomeMetersAway2D(this ILocation loc1, float directionDegrees, float distance)
        {
            Tuple<double, double> tuple = GeographyUtils.CalcLatLngSomeMetersAway2D(loc1.Latitude, loc1.Longitude, directionDegrees, distance);
            // Altitude is copied from loc1, so the offset point keeps the same height.
            return new EHLocation(tuple.Item1, tuple.Item2, loc1.Altitude);
        }

        public static bool IsNullOrEmpty(this ILocation loc)
        {
            // A location whose latitude, longitude and altitude are all 0 counts as empty, so a
            // real point at 0,0 at sea level is also treated as empty.
            return ((loc == null) || (((loc.Latitude == 0.0) && (loc.Longitude == 0.0)) && (loc.Altitude == 0.0)));
        }
    }
}
