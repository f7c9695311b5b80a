namespace PrireRa.Communication
{
    using System;

    /// <summary>
    /// A datagram as a connection received it.
    /// </summary>
    public class MavlinkDataEventArgs : EventArgs
    {
        public MavlinkDataEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
