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
    }
}
