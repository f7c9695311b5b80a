using System.Net;
using System.Net.Sockets;

namespace PrireRa.Tests.Helpers
{
    public static class FreePorts
    {
        /// <summary>A UDP port on 127.0.0.1 that nothing is bound to right now.</summary>
        public static int Udp()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>A TCP port on 127.0.0.1 that nothing listens on right now.</summary>
        public static int Tcp()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
