namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart
    {
        /// <summary>
        /// Telemetry streams by their MAVLink message id; the values match DataStreamType.
        /// </summary>
        public enum PDataStreamType : byte
        {
            GPS_RAW_INT = 24,
            RC_CHANNELS_RAW = 35,
        }
    }
}
