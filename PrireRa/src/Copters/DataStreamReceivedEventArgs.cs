/*
 * Event data naming which data stream type arrived; the value is fixed at construction.
 */
namespace PrireRa.Copters
{
    using System;

    public class DataStreamReceivedEventArgs : EventArgs
    {
        public DataStreamReceivedEventArgs(DataStreamType dataStreamType)
        {
            this.DataStreamType = dataStreamType;
        }

        public DataStreamType DataStreamType { get; private set; }
    }
}
