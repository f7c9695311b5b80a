using PrireRa.Communication;
using PrireRa.Stubs;
using System;
using System.Threading.Tasks;

namespace PrireRa.Tests.Helpers
{
    /// <summary>
    /// A flight-controller stand-in and a connection for the SDK, joined by UDP on 127.0.0.1.
    /// </summary>
    public sealed class DeviceLink : IDisposable
    {
        public DeviceLink(byte systemId = 7)
        {
            int devicePort = FreePorts.Udp(), sdkPort = FreePorts.Udp();
            Device = new FlightControllerStandIn(new UdpConnection("127.0.0.1", sdkPort, devicePort), systemId);
            Connection = new UdpConnection("127.0.0.1", devicePort, sdkPort);
        }

        public FlightControllerStandIn Device { get; }

        /// <summary>The SDK's end of the link.</summary>
        public UdpConnection Connection { get; }

        public Task StartDeviceAsync() => Device.StartAsync();

        public void Dispose()
        {
            Device.Dispose();
            Connection.Close();
        }

        /// <summary>Waits until the condition holds, for at most the timeout.</summary>
        public static async Task<bool> WaitUntilAsync(Func<bool> condition, int millisecondsTimeout = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(millisecondsTimeout);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                await Task.Delay(20);
            }
            return true;
        }
    }
}
