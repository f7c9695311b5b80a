/*
 * Event data carrying one received mission item, fixed once the event is built.
 */
namespace PrireRa.Copters
{
    using System;

    public class MissionItemReceivedEventArgs : EventArgs
    {
        public MissionItemReceivedEventArgs(IMission mission)
        {
            Mission = mission;
        }

        public IMission Mission { get; private set; }
    }
}
