/*
 * Event data carrying a heartbeat count that is fixed at construction.
 */
namespace PrireRa.Copters
{
    using System;

    public class HeartbeatReceivedEventArgs : EventArgs
    {
        public HeartbeatReceivedEventArgs(ulong count)
        {
            Count = count;
        }

        public ulong Count { get; private set; }
    }
}
