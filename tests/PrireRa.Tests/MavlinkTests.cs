/*
 * Checks MAVLink 1 framing from both ends. A heartbeat built by PrireraCopter is compared byte by
 * byte, and its checksum is recomputed with a local CRC. The same frame is then sent over loopback
 * UDP to a connected copter, whose heartbeat event must fire and whose state must mirror the
 * struct. A second test pins CRC extras in the message tables.
 */
using PrireRa.Communication;
using PrireRa.Copters;
using PrireRa.Tests.Helpers;
using System;
using System.Threading.Tasks;
using Xunit;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Tests
{
    public class MavlinkTests
    {
        /// <summary>CRC-16/MCRF4XX, bit by bit, as the MAVLink spec defines it.</summary>
        private static ushort X25(byte[] data, int from, int count, byte crcExtra)
        {
            // Starts at 0xFFFF and shifts right, folding in the reflected polynomial 0x8408
            // whenever the bit shifted out is 1; there is no final XOR.
            ushort crc = 0xFFFF;
            void Add(byte b)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            for (int i = from; i < from + count; i++)
                Add(data[i]);
            // MAVLink folds the message's CRC extra in after the frame bytes, so a frame whose
            // layout differs from the receiver's table fails the check.
            Add(crcExtra);
            return crc;
        }

        [Fact]
        public async Task HeartbeatFrame_HasTheMavlink1LayoutAndCrc_AndTheReaderGetsTheStructBack()
        {
            var heartbeat = new mavlink_heartbeat_t { custom_mode = 0x01020304, type = 2, autopilot = 0, base_mode = 0x81, system_status = 4, mavlink_version = 3 };

            byte[] frame = PrireraCopter.BuildPacketToSend(false, MAVLINK_MSG_ID.HEARTBEAT, heartbeat, 42, 3, 0xFE);

            // The first 15 bytes are the start byte, payload length 9, sequence 42, system 255,
            // component 190 and message id 0. Then comes the payload: custom_mode little-endian
            // (0x01020304 as 04 03 02 01) followed by the four single-byte fields.
            Assert.Equal(new byte[] { 0xFE, 9, 42, 255, 190, 0, 0x04, 0x03, 0x02, 0x01, 2, 0, 0x81, 4, 3 }, new ArraySegment<byte>(frame, 0, 15));
            Assert.Equal(17, frame.Length);
            // The CRC covers the 14 bytes after the start byte plus the heartbeat's extra 50, and
            // it is stored little-endian in the last two bytes.
            Assert.Equal(X25(frame, 1, 14, 50), BitConverter.ToUInt16(frame, 15));

            int copterPort = FreePorts.Udp(), devicePort = FreePorts.Udp();
            var deviceEnd = new UdpConnection("127.0.0.1", copterPort, devicePort);
            var copter = new PrireraCopter(new UdpConnection("127.0.0.1", devicePort, copterPort), false, false);
            int heartbeats = 0;
            copter.ReceiveHeartBearEvent += (s, e, c) => heartbeats++;
            await deviceEnd.OpenAsync();
            await copter.ConnectAsync();
            try
            {
                await deviceEnd.WriteAsync(frame, 0, frame.Length);

                Assert.True(await DeviceLink.WaitUntilAsync(() => heartbeats == 1));
                Assert.Equal(0x01020304u, copter.mode);
                Assert.Equal(MAV_TYPE.QUADROTOR, copter.aptype);
                Assert.Equal(MAV_AUTOPILOT.GENERIC, copter.apname);
                Assert.True(copter.armed);
                Assert.Equal(3, copter.mavlinkversion);
                Assert.Equal(255, copter.sysid);
                Assert.Equal(190, copter.compid);
            }
            finally
            {
                await copter.DisconnectAsync();
                deviceEnd.Close();
            }
        }

        [Fact]
        public void CrcExtras_FollowThePublicTableAndTheMavlinkRuleForOwnMessages()
        {
            Assert.Equal(50, MAVLINK_MESSAGE_CRCS[MAVLINK_MSG_ID.HEARTBEAT]);
            Assert.Equal(152, MAVLINK_MESSAGE_CRCS[MAVLINK_MSG_ID.COMMAND_LONG]);
            // LANDGEAR_CMD (cmd, period): the rule over "LANDGEAR_CMD uint8_t cmd uint8_t period".
            Assert.Equal(47, MAVLINK_MESSAGE_CRCS[190]);
            Assert.Equal(47, MAVLINK_MESSAGE_CRCS[210]);
            // VFR_HUD: the old layout is the public one; the new one adds a distance field.
            Assert.Equal(20, MAVLINK_MESSAGE_OLD_CRCS[MAVLINK_MSG_ID.VFR_HUD]);
            Assert.NotEqual(20, MAVLINK_MESSAGE_CRCS[MAVLINK_MSG_ID.VFR_HUD]);
        }
    }
}
