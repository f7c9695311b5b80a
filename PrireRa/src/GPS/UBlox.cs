/*
 * Reads a u-blox receiver's serial stream on a background thread and splits it into UBX and RTCM
 * frames. Open creates the port and starts ComThread, which appends incoming bytes to bufQueue and
 * hands them to ParseBuffer. ParseBuffer dispatches on each header byte to the UBX or RTCM
 * parsers, which call Read for more bytes when a frame is incomplete. UBX survey-in or config
 * replies set isCorrectionReady, and RTCM frames that pass the CRC-24Q check go into a bounded
 * concurrent queue that GetRTCMMessages drains. bufQueue is used only by the reading thread.
 */
using PrireRa.Communication;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Prirera.GPS
{
    public class UBloxM8P : IDGPS
    {
        /// <summary>
        /// Largest single read and the size of buffer, so ComThread never asks for more than buffer
        /// holds.
        /// </summary>
        static int MAX_READ_BUF_LEN = 1024 * 100;
        static int MAX_MESSAGE_QUEUE_LEN = 20;

        SerialPortConnection serialport;
        byte[] buffer = new byte[MAX_READ_BUF_LEN];
        /// <summary>
        /// Bytes read but not yet parsed, in arrival order.
        /// </summary>
        Queue<byte> bufQueue = new Queue<byte>();

        bool isCorrectionReady;

        /// <summary>
        /// Throws when the port cannot be opened, so a constructed instance has a running reader
        /// thread.
        /// </summary>
        public UBloxM8P(string comport)
        {
            if (!Open(comport))
            {
                throw new Exception("UBlox M8P can't open " + comport);
            }
        }

        public bool IsCorrectionReady
        {
            get { return isCorrectionReady; }
        }

        public bool HasRTCMMessages
        {
            get { return RTCMMessages.Count > 0; }
        }

        Thread comThread;

        /// <summary>
        /// Stops the reader thread before closing the port, so the port is not closed while the
        /// thread still reads it.
        /// </summary>
        public void Close()
        {
            if (comThread == null)
            {
                return;
            }

            comThread.Abort();
            comThread.Join();

            if (serialport != null)
            {
                if (serialport.IsOpen)
                {
                    serialport.Close();
                }
            }
        }

        /// <summary>
        /// Any earlier reader thread and port are shut down first. Returns false without starting a
        /// thread when creating or opening the port throws, or when the port does not report open.
        /// </summary>
        public bool Open(string comport)
        {
            if (comThread != null)
            {
                Close();
            }

            try
            {
                serialport = new SerialPortConnection(comport);
                serialport.Open();
                if (!serialport.IsOpen)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            comThread = new Thread(ComThread);
            comThread.Start();
            return true;
        }

        /// <summary>
        /// SerialPortConnection.Read waits until count bytes are available, so this blocks until
        /// then, or returns 0 once the port is closed.
        /// </summary>
        private int Read(int count)
        {
            int len = serialport.Read(buffer, 0, count);
            for (int i = 0; i < len; i++)
            {
                bufQueue.Enqueue(buffer[i]);
            }
            return len;
        }

        /// <summary>
        /// Callers make sure at least n bytes are queued.
        /// </summary>
        private void DequeueBuf(int n)
        {
            for (int i = 0; i < n; ++i)
            {
                bufQueue.Dequeue();
            }
        }

        // 0x3B
        private void ParseUBX_NAV_SVIN()
        {
            // UBX lengths are little-endian, so this is the low byte; only the 40-byte form is
            // handled, and the high byte is dropped next.
            byte size = bufQueue.Dequeue();
            if (size != 40)
            {
                return;
            }
            bufQueue.Dequeue();
            // The header is already taken, so the rest of the message is waited for.
            while (bufQueue.Count < 40)
            {
                Read(40 - bufQueue.Count);
            }
            // Skips to the valid and active flags at payload offsets 36 and 37; correction counts
            // as ready once the survey is valid and no longer active.
            DequeueBuf(36);
            byte valid = bufQueue.Dequeue();
            byte active = bufQueue.Dequeue();
            isCorrectionReady = (valid == 1 && active == 0);
        }

        // 0x01
        private void ParseUBX_NAV()
        {
            byte cid = bufQueue.Dequeue();
            switch (cid)
            {
                case (byte)UBloxMessage.MessagePreamble.UBX_NAV_SVIN:
                    ParseUBX_NAV_SVIN();
                    break;
                default:
                    break;
            }
        }

        // 0x01
        private void ParseUBX_CFG_MSG()
        {
            // Unlike the SVIN parser, this reads a two-byte length and does not wait for more
            // data: with fewer than 40 bytes queued it returns without reading.
            ushort size = ParseUInt16();
            if (size != 40)
            {
                return;
            }
            if (bufQueue.Count < 40)
            {
                return;
            }
            DequeueBuf(36);
            byte valid = bufQueue.Dequeue();
            byte active = bufQueue.Dequeue();
            isCorrectionReady = (valid == 1 && active == 0);
        }

        // 0x00
        private void ParseUBX_CFG_PRT()
        {
            Console.WriteLine("Parsing UBX_CFG_PRT message.");
            // Only the 20-byte payload form is handled; the byte after it is the high length byte
            // and is dropped.
            byte size = bufQueue.Dequeue();
            if (size != 20)
            {
                return;
            }

            bufQueue.Dequeue();
            // Waits for the 20 payload bytes plus 2 checksum bytes.
            while (bufQueue.Count < 22)
            {
                Read(22 - bufQueue.Count);
            }
            // Rebuilds class, id and both length bytes in front of the 22 read bytes so CheckCRC
            // sums the whole frame: 4 + 22 = 26 bytes, checksum last.
            byte[] buf = new byte[26];
            int j = 0;
            buf[j++] = (byte)UBloxMessage.MessagePreamble.UBX_CFG;
            buf[j++] = (byte)UBloxMessage.MessagePreamble.UBX_CFG_PRT;
            buf[j++] = size;
            buf[j++] = 0;

            for (int i = 4; i < 26; ++i)
            {
                buf[i] = bufQueue.Dequeue();
            }
            UBloxMessage.CheckCRC(buf);
        }

        // 0x06
        private void ParseUBX_CFG()
        {
            byte cid = bufQueue.Dequeue();

            switch (cid)
            {
                case (byte)UBloxMessage.MessagePreamble.UBX_CFG_PRT:
                    ParseUBX_CFG_PRT();
                    break;
                case (byte)UBloxMessage.MessagePreamble.UBX_CFG_MSG:
                    ParseUBX_CFG_MSG();
                    break;
                default:
                    break;
            }
        }

        private void ParseUBX()
        {
            // A wrong second header byte returns with both bytes consumed, and ParseBuffer resumes
            // at the next byte.
            byte header2 = bufQueue.Dequeue();
            if (header2 != (byte)UBloxMessage.MessagePreamble.UBX_Header2)
            {
                return;
            }

            byte classid = bufQueue.Dequeue();

            switch (classid)
            {
                case (byte)UBloxMessage.MessagePreamble.UBX_NAV:
                    ParseUBX_NAV();
                    break;
                case (byte)UBloxMessage.MessagePreamble.UBX_CFG:
                    ParseUBX_CFG();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ParseBuffer waits for this many queued bytes before taking a header byte.
        /// </summary>
        const byte MinMessageLen = 16;
        const byte mid_ubx1 = 0xB5;
        const byte mid_rtcm = 0xD3;

        private ushort ParseUInt16()
        {
            // The first byte is the high byte: 0x00, 0x13 gives 19.
            byte even = bufQueue.Dequeue();
            byte odd = bufQueue.Dequeue();
            return (ushort)((even << 8) + odd);
        }

        /// <summary>
        /// Concurrent so GetRTCMMessages can drain it from another thread while the reader adds to
        /// it.
        /// </summary>
        ConcurrentQueue<byte[]> RTCMMessages = new ConcurrentQueue<byte[]>();

        private void AddRTCMMessage(byte[] message)
        {
            // Drops the oldest frames first so the newest one fits within MAX_MESSAGE_QUEUE_LEN.
            while (RTCMMessages.Count >= MAX_MESSAGE_QUEUE_LEN)
            {
                byte[] trash;
                RTCMMessages.TryDequeue(out trash);
            }
            RTCMMessages.Enqueue(message);
        }

        private void ParseRTCM()
        {
            // try read length
            if (bufQueue.Count < 5)
            {
                return;
            }
            // The 0xD3 byte is already taken; the 10-bit frame length sits under 6 reserved bits,
            // so any value of 1024 or more is rejected.
            ushort size = ParseUInt16();
            Console.WriteLine("RTCM packet len: {0}", size);
            if (size >= 1024)
            {
                return;
            }

            // Payload plus the 3-byte CRC-24Q: for size 19, 22 bytes are awaited and the rebuilt
            // message is 25 bytes with header and length in front.
            int totalLen = size + 3;
            while (bufQueue.Count < totalLen)
            {
                Read(totalLen - bufQueue.Count);
            }

            byte[] message = new byte[totalLen + 3];
            message[0] = mid_rtcm;
            message[1] = (byte)((size >> 8) & 0xFF);
            message[2] = (byte)(size & 0xFF);
            for (int i = 0; i < totalLen; ++i)
            {
                message[i + 3] = bufQueue.Dequeue();
            }

            // The check covers the whole rebuilt frame; frames that fail are printed in hex and
            // not queued.
            bool valid = CRC24Q.crc24q_check(message);
            Console.WriteLine("RTCM message CRC is valid: {0}", valid);
            if (valid)
            {
                AddRTCMMessage(message);
            }
            else
            {
                string str = string.Join(" ", message.Select(b => string.Format("{0:X}", b)));
                Console.WriteLine(str);
            }
        }

        private void ParseBuffer()
        {
            // Bytes that start neither a UBX nor an RTCM frame are dropped one by one, so parsing
            // moves to the next header byte.
            while (bufQueue.Count >= MinMessageLen)
            {
                byte header1 = bufQueue.Dequeue();
                switch (header1)
                {
                    case mid_ubx1:
                        ParseUBX();
                        break;
                    case mid_rtcm:
                        ParseRTCM();
                        break;
                    default:
                        break;
                }
            }
        }

        private void ComThread()
        {
            // Polls every millisecond and parses only after a read returned data.
            while (true)
            {
                Thread.Sleep(1);

                if (serialport.Available <= 0)
                {
                    continue;
                }
                int readLen = Math.Min(serialport.Available, MAX_READ_BUF_LEN);
                int len = Read(readLen);
                if (len <= 0)
                {
                    continue;
                }
                ParseBuffer();
            }
        }

        /// <summary>
        /// Returns the oldest queued frame, or null when none is queued; the loop stops once a
        /// dequeue succeeds or the queue empties, so null can still come back.
        /// </summary>
        public byte[] GetRTCMMessages()
        {
            if (RTCMMessages.Count == 0)
            {
                return null;
            }
            byte[] msg = null;
            bool valid;
            do
            {
                valid = RTCMMessages.TryDequeue(out msg);
            } while (!valid && RTCMMessages.Count > 0);
            return msg;
        }

        /// <summary>
        /// A write failure closes the port and rethrows.
        /// </summary>
        public void SendMessage(byte[] buf)
        {
            serialport.Write(buf, 0, buf.Length);
        }
    }

    class UBloxMessage
    {
        public enum MessagePreamble
        {
            UBX_Header1 = 0xB5,
            UBX_Header2 = 0x62,

            UBX_NAV = 0x01,
            UBX_NAV_SVIN = 0x3B,

            UBX_CFG = 0x06,
            UBX_CFG_PRT = 0x00,
            UBX_CFG_MSG = 0x01,

            RTCM_Header = 0xD3,
        }

        public const int MinMessageLen = 16;

        /// <summary>
        /// 8-bit Fletcher sum over every byte but the last two, where the checksum sits; masking at
        /// the end matches masking each step. Example: {1, 2, _, _} gives a = 3, b = 4.
        /// </summary>
        public static byte[] ComputeCRC(byte[] buf)
        {
            uint crc_a = 0;
            uint crc_b = 0;
            for (int i = 0; i < buf.Length - 2; ++i)
            {
                crc_a += buf[i];
                crc_b += crc_a;
            }
            crc_a = crc_a & 0xFF;
            crc_b = crc_b & 0xFF;
            return new byte[] { (byte)crc_a, (byte)crc_b };
        }

        /// <summary>
        /// True when the computed pair equals the last two bytes.
        /// </summary>
        public static bool CheckCRC(byte[] buf)
        {
            var checksum = ComputeCRC(buf);
            return checksum[0] == buf[buf.Length - 2] && checksum[1] == buf[buf.Length - 1];
        }
    }
}
