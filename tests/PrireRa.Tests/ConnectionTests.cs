/*
 * Checks the connection classes: bytes crossing between two loopback UdpConnections, a burst of
 * 300 one-byte datagrams read within a time limit, reads after Close or before opening that return
 * 0, and a UdpServer broadcast that must not fail with a null reference. OpenPairAsync builds the
 * crossed pair, and each test that opens one closes both ends in finally.
 */
using PrireRa.Communication;
using PrireRa.Tests.Helpers;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PrireRa.Tests
{
    public class ConnectionTests
    {
        /// <summary>Two UDP connections on 127.0.0.1, each sending to the other's port.</summary>
        private static async Task<(IConnection, IConnection)> OpenPairAsync()
        {
            int portA = FreePorts.Udp(), portB = FreePorts.Udp();
            // The first port is where a connection sends and the second is where it listens, so a
            // sends to b's port and b sends to a's.
            IConnection a = new UdpConnection("127.0.0.1", portB, portA);
            IConnection b = new UdpConnection("127.0.0.1", portA, portB);
            await a.OpenAsync();
            await b.OpenAsync();
            return (a, b);
        }

        [Fact]
        public async Task UdpConnections_OnLoopback_CarryBytesFromOneToTheOther()
        {
            var (a, b) = await OpenPairAsync();
            try
            {
                // Offset 1 and count 4 skip the leading 9. The six bytes come in two writes and
                // are read back by a single ReadAsync of 6, so the reader has to join both
                // datagrams.
                await a.WriteAsync(new byte[] { 9, 1, 2, 3, 4 }, 1, 4);
                await a.WriteAsync(new byte[] { 5, 6 }, 0, 2);

                var buffer = new byte[6];
                // The 5 s token ends the read if a datagram is lost, so the test fails instead of
                // hanging.
                using (var cts = new CancellationTokenSource(5000))
                {
                    Assert.Equal(6, await b.ReadAsync(buffer, 0, 6, cts.Token));
                }
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, buffer);
            }
            finally
            {
                a.Close();
                b.Close();
            }
        }

        [Fact]
        public async Task UdpConnection_BurstOfDatagrams_IsTakenInWithoutAPauseEach()
        {
            var (a, b) = await OpenPairAsync();
            try
            {
                for (var i = 0; i < 300; i++)
                    await a.WriteAsync(new byte[] { (byte)i }, 0, 1);

                var buffer = new byte[300];
                // 1500 ms for 300 datagrams leaves 5 ms each on average, so a reader that waits a
                // fixed time after every datagram does not pass.
                using (var cts = new CancellationTokenSource(1500))
                {
                    Assert.Equal(300, await b.ReadAsync(buffer, 0, 300, cts.Token));
                }
                // Values are cast to byte, so the last one wraps: 299 % 256 = 43.
                Assert.Equal(299 % 256, buffer[299]);
            }
            finally
            {
                a.Close();
                b.Close();
            }
        }

        [Fact]
        public async Task UdpConnection_ReadAfterClose_ReadsNothing()
        {
            IConnection connection = new UdpConnection("127.0.0.1", FreePorts.Udp(), FreePorts.Udp());
            await connection.OpenAsync();
            connection.Close();

            Assert.False(connection.IsOpen);
            // Reading from a closed connection is expected to return 0, not to throw or block.
            Assert.Equal(0, await connection.ReadAsync(new byte[4], 0, 4));
        }

        /// <summary>Whether the broadcast leaves depends on this machine's network; it must not fail for want of a client.</summary>
        [Fact]
        public async Task UdpServer_BroadcastBeforeStartReceiving_HasAClientToSendWith()
        {
            using (var server = new UdpServer(FreePorts.Udp()))
            {
                // Record.ExceptionAsync catches any failure, and only a NullReferenceException
                // fails the test; any other error, or none, passes.
                var error = await Record.ExceptionAsync(() => server.BroadcastAsync(new byte[] { 7, 8, 9 }, FreePorts.Udp()));

                Assert.IsNotType<System.NullReferenceException>(error);
            }
        }

        [Fact]
        public void SerialPortConnection_ReadBeforeOpen_ReadsNothing()
        {
            // The port is never opened, so Read must return 0 without touching the device.
            var connection = new SerialPortConnection("/dev/ttyS99");

            Assert.Equal(0, connection.Read(new byte[4], 0, 4));
        }
    }
}
