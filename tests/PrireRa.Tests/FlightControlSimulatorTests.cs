/*
 * Runs FlightControlSimulator against a PrireraCopter reader over loopback UDP and inspects the
 * raw frames. Heartbeats must appear, GPS_RAW_INT positions must lie near the set point with fix
 * type 3, and no new positions may come after Stop. Frames use the MAVLink v1 layout, with the
 * message id at byte 5 and the payload from byte 6.
 */
using PrireRa.Communication;
using PrireRa.Copters;
using PrireRa.Protocols;
using PrireRa.Simulation;
using PrireRa.Tests.Helpers;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Tests
{
    public class FlightControlSimulatorTests
    {
        /// <summary>Metres between two points, by the flat-earth approximation that holds over a few metres.</summary>
        private static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            // 111,320 m per degree of latitude. Longitude degrees shrink by cos(latitude): at
            // 23.1° that is about 0.92, so roughly 102,400 m per degree.
            double north = (lat2 - lat1) * 111320.0, east = (lng2 - lng1) * 111320.0 * Math.Cos(lat1 * Math.PI / 180);
            return Math.Sqrt(north * north + east * east);
        }

        [Fact]
        public async Task Run_SendsHeartbeatsAndPositionsNearTheSetPoint_AndStopEndsThePositions()
        {
            int simulatorPort = FreePorts.Udp(), readerPort = FreePorts.Udp();
            var simulator = new FlightControlSimulator(new UdpConnection("127.0.0.1", readerPort, simulatorPort)) { Latitude = 23.1, Longitude = 113.3 };
            var reader = new PrireraCopter(new UdpConnection("127.0.0.1", simulatorPort, readerPort), false, false);
            var frames = new ConcurrentQueue<byte[]>();
            // Each frame is queued as a copy, so what was kept stays as it was received.
            reader.PacketReceived += (s, e) => frames.Enqueue((byte[])e.Packet.Clone());
            await reader.ConnectAsync();
            try
            {
                simulator.Run();

                Assert.True(await DeviceLink.WaitUntilAsync(() => frames.Count(f => f[5] == mavlink_gps_raw_int_t.MAVLINK_MSG_ID) >= 2));
                Assert.Contains(frames, f => f[5] == MAVLINK_MSG_ID.HEARTBEAT);
                var positions = frames.Where(f => f[5] == mavlink_gps_raw_int_t.MAVLINK_MSG_ID).Select(f => MavlinkUtil.ByteArrayToStructure<mavlink_gps_raw_int_t>(f, 6)).ToArray();
                // Each pass moves the position 5 m from the last one.
                Assert.InRange(Metres(23.1, 113.3, positions[0].lat * 1e-7, positions[0].lon * 1e-7), 4, 6);
                // The second may be up to two 5 m steps away, so it is allowed anywhere within 11
                // m.
                Assert.InRange(Metres(23.1, 113.3, positions[1].lat * 1e-7, positions[1].lon * 1e-7), 0, 11);
                Assert.Equal(3, positions[0].fix_type);

                simulator.Stop();
                // The 1 s wait lets frames already on the way arrive before counting. The 1.5 s
                // that follow must bring no new positions.
                await Task.Delay(1000);
                int stopped = frames.Count(f => f[5] == mavlink_gps_raw_int_t.MAVLINK_MSG_ID);
                await Task.Delay(1500);
                Assert.Equal(stopped, frames.Count(f => f[5] == mavlink_gps_raw_int_t.MAVLINK_MSG_ID));
            }
            finally
            {
                await reader.DisconnectAsync();
            }
        }
    }
}
