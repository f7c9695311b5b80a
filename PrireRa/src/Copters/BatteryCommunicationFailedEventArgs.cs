/*
 * Carries a MAVLink name and an unsigned 64-bit value as data for a battery-communication-failure
 * event.
 */
using System;

namespace PrireRa.Copters
{
    public class BatteryCommunicationFailedEventArgs : System.EventArgs
    {
        string mavlinkName;
        public string MavlinkName
        {
            get { return mavlinkName; }
            set { mavlinkName = value; }
        }

        ulong value;
        public ulong Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
