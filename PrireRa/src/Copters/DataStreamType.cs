/*
 * Byte identifiers of the streams that DataStreamReceivedEventArgs reports.
 */
namespace PrireRa.Copters
{
    public enum DataStreamType : byte
    {
        GPS_RAW_INT = 0x18,
        RC_CHANNELS_RAW = 0x23,
        SYS_STATUS = 1
    }
}
