/*
 * Event data that wraps one mavlink_ballcam_rpy_t struct; the property is internal, so only this
 * assembly can read or set it.
 */
namespace PrireRa.Copters
{
    public class CANDataRepliedEventArgs : System.EventArgs
    {
        Protocols.MAVLink.mavlink_ballcam_rpy_t rpyStruct;
        internal Protocols.MAVLink.mavlink_ballcam_rpy_t RpyStruct
        {
            get { return rpyStruct; }
            set { rpyStruct = value; }
        }
    }
}
