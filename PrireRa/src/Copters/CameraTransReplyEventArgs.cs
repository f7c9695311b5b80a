/*
 * Event data for a camera transfer reply: a sequence byte, an ID byte, a data buffer and a
 * separate length. DataLength is stored apart from Data, so it may differ from Data.Length.
 */
using System;

namespace PrireRa.Copters
{
    public class CameraTransReplyEventArgs:System.EventArgs
    {
        byte seq;
        public byte Seq
        {
            get { return seq; }
            set { seq = value; }
        }

        byte id;
        public byte ID
        {
            get { return id; }
            set { id = value; }
        }

        byte[] data;
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        int dataLength;
        public int DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }
    }
}
