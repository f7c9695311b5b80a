/*
 * Shared limits for channel values, tilt, velocity and acceleration, plus one gimbal command byte.
 */
namespace PrireRa.Copters
{
    public static class Constants
    {
        public const float MAX_ACCEL = 10f;
        /// <summary>
        /// Channels span 1100 to 1900, which is 1500 plus or minus 400; the hover band is 1500 plus
        /// or minus 30.
        /// </summary>
        public const ushort MAX_CHANNEL = 1900;
        public const ushort MAX_CHANNEL_DELTA = 370;
        public const ushort HOVER_CHANNEL = 1500;
        public const ushort MAX_HOVER_CHANNEL = 1530;
        public const float MAX_TILT_IN_FLIGHT = 45f;
        public const float MAX_VEL = 5f;
        public const ushort MIN_CHANNEL = 1100;
        public const ushort MIN_HOVER_CHANNEL = 1470;
        public const byte CMD_GET_OR_SET_GIMBAL_CONFIGS = 0x13;
    }
}
