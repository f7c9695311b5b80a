/*
 * Event data pairing a packet ID with its raw bytes; the array reference is stored as passed, so
 * both sides see any later change.
 */
using System;

namespace PrireRa.Copters
{
    public partial class PrireraCopter
    {
        public class PacketReceivedEventArgs : EventArgs
        {
            public byte PacketId { get; private set; }
            public byte[] Data { get; private set; }

            public PacketReceivedEventArgs(byte packetId, byte[] data)
            {
                this.PacketId = packetId;
                this.Data = data;
            }
        }
    }
}
