// Stand-in for the outside px4uploader library that the user tool flashes firmware with: a small
// uploader of its own for the PX4 bootloader's serial protocol (sync, device info, erase,
// program, CRC check, reboot). Only the members that CopterUpdater calls are here.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace px4uploader
{
    public delegate void ProgressEventHandler(double completed, string message);

    public class Uploader
    {
        private const byte INSYNC = 0x12, OK = 0x10, FAILED = 0x11, INVALID = 0x13, EOC = 0x20;
        private const byte GET_SYNC = 0x21, GET_DEVICE = 0x22, CHIP_ERASE = 0x23, PROG_MULTI = 0x27;
        private const byte GET_CRC = 0x29, GET_OTP = 0x2a, REBOOT = 0x30;
        private const byte INFO_BL_REV = 1, INFO_BOARD_ID = 2, INFO_BOARD_REV = 3, INFO_FLASH_SIZE = 4;
        private const int PROG_MULTI_MAX = 252, OTP_SIZE = 512;

        private readonly SerialPort _port;
        private int _blRev, _boardId, _boardRev, _flashSize;

        /// <summary>Opens the port; throws when it cannot be opened.</summary>
        public Uploader(string port, int baud)
        {
            _port = new SerialPort(port, baud) { ReadTimeout = 500, WriteTimeout = 500 };
            _port.Open();
        }

        /// <summary>Raised while erasing ("擦除"), programming ("烧写") and verifying ("校验").</summary>
        public event ProgressEventHandler ProgressEvent;

        /// <summary>When set, verifyotp does not check the one-time-programmable area.</summary>
        public bool skipotp { get; set; }

        /// <summary>Synchronises with the bootloader and reads its revision, board and flash size.</summary>
        public void identify()
        {
            _port.DiscardInBuffer();
            Send(GET_SYNC, EOC);
            GetSync();
            _blRev = GetInfo(INFO_BL_REV);
            _boardId = GetInfo(INFO_BOARD_ID);
            _boardRev = GetInfo(INFO_BOARD_REV);
            _flashSize = GetInfo(INFO_FLASH_SIZE);
        }

        /// <summary>Reads the OTP area and throws when it was never programmed, unless skipotp is set.</summary>
        public void verifyotp()
        {
            if (skipotp)
            {
                return;
            }
            var blank = true;
            for (var address = 0; address < OTP_SIZE; address += 4)
            {
                Send(GET_OTP, (byte)address, (byte)(address >> 8), (byte)(address >> 16), (byte)(address >> 24), EOC);
                var word = Read(4, 500);
                GetSync();
                blank &= Array.TrueForAll(word, b => b == 0xFF);
            }
            if (blank)
            {
                throw new InvalidDataException("The board's OTP area is blank.");
            }
        }

        /// <summary>
        /// Throws when the board already holds this firmware (the same CRC); an IOException when
        /// the link breaks.
        /// </summary>
        public void currentChecksum(Firmware fw)
        {
            if (ReadCrc() == ExpectedCrc(fw))
            {
                throw new InvalidOperationException("The board already holds this firmware.");
            }
        }

        /// <summary>Erases the flash, programs the image, checks its CRC and reboots into the new firmware.</summary>
        public void upload(Firmware fw)
        {
            if (fw.BoardId != _boardId)
            {
                throw new InvalidOperationException($"The firmware is for board {fw.BoardId}, this board is {_boardId}.");
            }
            if (fw.Image.Length > _flashSize)
            {
                throw new InvalidOperationException("The firmware does not fit in the board's flash.");
            }
            Erase();
            for (var offset = 0; offset < fw.Image.Length; offset += PROG_MULTI_MAX)
            {
                var length = Math.Min(PROG_MULTI_MAX, fw.Image.Length - offset);
                var packet = new byte[length + 3];
                packet[0] = PROG_MULTI;
                packet[1] = (byte)length;
                Buffer.BlockCopy(fw.Image, offset, packet, 2, length);
                packet[length + 2] = EOC;
                Send(packet);
                GetSync();
                ProgressEvent?.Invoke((offset + length) * 100.0 / fw.Image.Length, "烧写");
            }
            ProgressEvent?.Invoke(0, "校验");
            if (ReadCrc() != ExpectedCrc(fw))
            {
                throw new InvalidDataException("The programmed image does not match the firmware's CRC.");
            }
            ProgressEvent?.Invoke(100, "校验");
            __reboot();
        }

        public void __reboot()
        {
            Send(REBOOT, EOC);
        }

        public void close()
        {
            _port.Close();
        }

        private void Erase()
        {
            Send(CHIP_ERASE, EOC);
            // Erasing takes seconds: the reply is awaited for up to 20 s, with progress on the
            // way.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                ProgressEvent?.Invoke(Math.Min(watch.Elapsed.TotalSeconds * 10, 99), "擦除");
                if (_port.BytesToRead >= 2)
                {
                    GetSync();
                    ProgressEvent?.Invoke(100, "擦除");
                    return;
                }
                if (watch.Elapsed.TotalSeconds > 20)
                {
                    throw new TimeoutException("The bootloader did not finish erasing.");
                }
                System.Threading.Thread.Sleep(200);
            }
        }

        private int GetInfo(byte param)
        {
            Send(GET_DEVICE, param, EOC);
            var value = BitConverter.ToInt32(Read(4, 500), 0);
            GetSync();
            return value;
        }

        private uint ReadCrc()
        {
            Send(GET_CRC, EOC);
            var crc = BitConverter.ToUInt32(Read(4, 10000), 0);
            GetSync();
            return crc;
        }

        /// <summary>The CRC the bootloader reports for this image: over the image and the 0xFF-filled rest of the flash.</summary>
        private uint ExpectedCrc(Firmware fw)
        {
            var crc = Crc32(0, fw.Image, fw.Image.Length);
            var fill = new byte[] { 0xFF };
            for (var i = fw.Image.Length; i < _flashSize; i++)
            {
                crc = Crc32(crc, fill, 1);
            }
            return crc;
        }

        private static readonly uint[] CrcTable = BuildCrcTable();

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static uint Crc32(uint state, byte[] data, int length)
        {
            for (var i = 0; i < length; i++)
            {
                state = CrcTable[(state ^ data[i]) & 0xFF] ^ (state >> 8);
            }
            return state;
        }

        private void GetSync()
        {
            var reply = Read(2, 1000);
            if (reply[0] != INSYNC)
            {
                throw new IOException($"No sync from the bootloader (got 0x{reply[0]:X2}).");
            }
            if (reply[1] == INVALID || reply[1] == FAILED)
            {
                throw new InvalidOperationException($"The bootloader refused the command (0x{reply[1]:X2}).");
            }
            if (reply[1] != OK)
            {
                throw new IOException($"Unexpected reply from the bootloader (0x{reply[1]:X2}).");
            }
        }

        private void Send(params byte[] data)
        {
            _port.Write(data, 0, data.Length);
        }

        /// <summary>Reads exactly count bytes; a timeout or a closed port ends as an IOException.</summary>
        private byte[] Read(int count, int millisecondsTimeout)
        {
            var buffer = new byte[count];
            var watch = Stopwatch.StartNew();
            var read = 0;
            try
            {
                while (read < count)
                {
                    if (_port.BytesToRead > 0)
                    {
                        read += _port.Read(buffer, read, count - read);
                    }
                    else if (watch.ElapsedMilliseconds > millisecondsTimeout)
                    {
                        throw new IOException("The bootloader did not answer in time.");
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(5);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                throw new IOException("The port is closed.", e);
            }
            return buffer;
        }
    }
}
