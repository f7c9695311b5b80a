/*
 * Helpers for positions given in degrees. Distances use the haversine formula, with an optional
 * altitude difference added. Bearings and offset points use a local metres-to-degrees scale. The
 * file also has a segment crossing test and angle conversion and wrapping. The ILocation overloads
 * unpack coordinates and delegate to the numeric ones.
 */
namespace PrireRa.Geography
{
    using System;

    public static class GeographyUtils
    {
        /// <summary>
        /// Degrees of latitude per metre, equal to 360 divided by GLOBE_CIRCUMFERENCE, so 1000 m is
        /// about 0.009 degrees.
        /// </summary>
        public const double METERS_TO_LAT_SPAN = 8.9932160591873063E-06;
        private const double DEG_TO_RAD = 0.017453292519943295;
        /// <summary>
        /// Mean Earth radius in metres, used by CalcDistance.
        /// </summary>
        private const double EARTH_RADIUS = 6371000;
        /// <summary>
        /// Equals 2π times 6371000 m.
        /// </summary>
        private const double GLOBE_CIRCUMFERENCE = 40030173.59204114;
        private const double GLOBE_RADIUS = 6371000;

        public static double CalcDirection2D(double lat1, double lng1, double lat2, double lng2)
        {
            // Both deltas become metres on a local flat plane, and Atan2(east, north) gives a
            // bearing clockwise from north in radians, wrapped to [0, 2π). For example, a point
            // due east gives π/2. The longitude scale uses lat1 only, and identical points give
            // Atan2(0, 0), which is 0.
            return (Math.Atan2((lng2 - lng1) / CalcMetersToLngSpan(lat1), (lat2 - lat1) / METERS_TO_LAT_SPAN).NormalizeDirectionRad());
        }

        public static double CalcDistance(ILocation l1, ILocation l2)
        {
            return CalcDistance(l1.Latitude, l1.Longitude, l1.Altitude, l2.Latitude, l2.Longitude, l2.Altitude);
        }

        public static double CalcDistance(double lat1, double lng1, double alt1, double lat2, double lng2, double alt2)
        {
            // Haversine: a is the squared half-chord of the arc between the points, and angle is
            // the central angle in radians.
            double deltaLat = (lat2 - lat1) * Math.PI / 180;
            double deltaLng = (lng2 - lng1) * Math.PI / 180;
            double a = (Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2)) + (((Math.Cos((lat1 * Math.PI) / 180) * Math.Cos((lat2 * Math.PI) / 180)) * Math.Sin(deltaLng / 2)) * Math.Sin(deltaLng / 2));
            double angle = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            // The altitude difference is added as the other leg of a right triangle, e.g. 300 m
            // over the ground and 400 m of height gives 500 m.
            double surfaceDistance = EARTH_RADIUS * angle;
            return Math.Sqrt(Math.Pow(alt2 - alt1, 2) + Math.Pow(surfaceDistance, 2));
        }

        public static double CalcDistance2D(ILocation2D l1, ILocation2D l2)
        {
            return CalcDistance2D(l1.Latitude, l1.Longitude, l2.Latitude, l2.Longitude);
        }

        public static double CalcDistance2D(double lat1, double lng1, double lat2, double lng2)
        {
            // Both altitudes are zero, so only the surface arc remains.
            return CalcDistance(lat1, lng1, 0, lat2, lng2, 0);
        }

        public static Tuple<double, double> CalcLatLngSomeMetersAway2D(double lat1, double lng1, double directionDegrees, double distance)
        {
            double directionRad = DegToRad(directionDegrees);
            // The north component is scaled by the fixed latitude span and the east component by
            // the span at lat1. For example, 100 m at 90° moves longitude by 100 ×
            // CalcMetersToLngSpan(lat1), while latitude changes only by rounding.
            double latitude = lat1 + (((distance * Math.Cos(directionRad)) * METERS_TO_LAT_SPAN));
            double longitude = lng1 + (((distance * Math.Sin(directionRad)) * CalcMetersToLngSpan(lat1)));
            return Tuple.Create(latitude, longitude);
        }

        public static ILocation2D CalcLatLngSomeMetersAway2D(ILocation2D loc1, double directionDegrees, double distance)
        {
            double directionRad = DegToRad(directionDegrees);
            double latitude = loc1.Latitude + (((distance * Math.Cos(directionRad)) * METERS_TO_LAT_SPAN));
            double longitude = loc1.Longitude + (((distance * Math.Sin(directionRad)) * CalcMetersToLngSpan(loc1.Latitude)));
            // The resulting altitude is 0, unlike the ILocation extension, which keeps the source
            // altitude.
            return new EHLocation(latitude, longitude, 0f);
        }

        public static double CalcMetersToLngSpan(double latitude)
        {
            // A metre spans more longitude away from the equator. At 60° the cosine is 0.5, so the
            // span doubles, and near ±90° the span grows without bound.
            return (METERS_TO_LAT_SPAN / Math.Cos(latitude * DEG_TO_RAD));
        }

        public static bool CheckCrossing2D(ILocation2D l1, ILocation2D l2, ILocation2D l3, ILocation2D l4)
        {
            return CheckCrossing2D(l1.Latitude, l1.Longitude, l2.Latitude, l2.Longitude, l3.Latitude, l3.Longitude, l4.Latitude, l4.Longitude);
        }

        public static bool CheckCrossing2D(double latA1, double lngA1, double latA2, double lngA2, double latB1, double lngB1, double latB2, double lngB2)
        {
            // Longitude is treated as x and latitude as y, giving y = slope·x + intercept for each
            // segment. Equal longitudes make a slope infinite, or NaN when the latitudes are equal
            // too.
            double slopeA = (latA2 - latA1) / (lngA2 - lngA1);
            double interceptA = latA1 - (slopeA * lngA1);
            double slopeB = (latB2 - latB1) / (lngB2 - lngB1);
            double interceptB = latB1 - (slopeB * lngB1);
            // The sign of slope·x − y + intercept tells which side of a line a point lies on, so
            // A's ends on opposite sides mean segment A straddles line B.
            bool aCrossesLineB = ((((slopeB * lngA1) - latA1) + interceptB) > 0) != ((((slopeB * lngA2) - latA2) + interceptB) > 0);
            bool bOnSameSideOfLineA = ((((slopeA * lngB1) - latB1) + interceptA) > 0) == ((((slopeA * lngB2) - latB2) + interceptA) > 0);
            // Both segments must straddle the other's line. A point exactly on a line gives 0,
            // which counts as the non-positive side.
            return (aCrossesLineB && !bOnSameSideOfLineA);
        }

        /// <summary>
        /// Conversion overloads for float, double and short; each one returns double.
        /// </summary>
        public static double DegToRad(this float value)
        {
            return (value * DEG_TO_RAD);
        }

        public static double DegToRad(this double value)
        {
            return (value * DEG_TO_RAD);
        }

        public static double DegToRad(this short value)
        {
            return (value * DEG_TO_RAD);
        }

        public static float NormalizeDirection(this float value)
        {
            // C# % keeps the dividend's sign, so a negative remainder is shifted up by 360. For
            // example, -30 becomes 330 and 725 becomes 5.
            value = value % 360f;
            if (value < 0.0)
            {
                value += 360;
            }
            return value;
        }

        public static double NormalizeDirection(this double value)
        {
            value = value % 360.0;
            if (value < 0.0)
            {
                value += 360;
            }
            return value;
        }

        public static double NormalizeDirectionRad(this double value)
        {
            // The same wrapping in radians, giving a result in [0, 2π).
            value = value % (2 * Math.PI);
            if (value < 0.0)
            {
                value += 2 * Math.PI;
            }
            return value;
        }

        public static double RadToDeg(this float value)
        {
            // Divides by the degree-to-radian factor, so π becomes 180.
            return (value / DEG_TO_RAD);
        }

        public static double RadToDeg(this double value)
        {
            return (value / DEG_TO_RAD);
        }
    }
}
