using PrireRa.Copters;
using PrireRa.Tests.Helpers;
using System.Threading.Tasks;
using Xunit;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Tests
{
    public class PrireraCopterTests
    {
        [Fact]
        public async Task Connect_ReceivesHeartbeatsAndLearnsTheSystemId()
        {
            using (var link = new DeviceLink(systemId: 7))
            {
                await link.StartDeviceAsync();
                var copter = new PrireraCopter(link.Connection, true, true);
                int heartbeats = 0;
                copter.ReceiveHeartBearEvent += (s, error, count) => heartbeats++;

                await copter.ConnectAsync();

                // Two heartbeats, not one, show the receive path keeps running after the first.
                Assert.True(await DeviceLink.WaitUntilAsync(() => heartbeats >= 2));
                Assert.True(copter.IsConnected);
                Assert.Equal(7, copter.sysid);
                Assert.Equal(MAV_TYPE.QUADROTOR, copter.aptype);
                // The copter's own heartbeats reach the device.
                Assert.True(await DeviceLink.WaitUntilAsync(() => link.Device.Received.ToArray().Length > 0 && System.Array.Exists(link.Device.Received.ToArray(), r => r.Item1 == MAVLINK_MSG_ID.HEARTBEAT)));

                await copter.DisconnectAsync();
                Assert.False(copter.IsConnected);
            }
        }

        [Fact]
        public async Task SetParamOnceAsync_IsStoredByTheDeviceAndReadBack()
        {
            using (var link = new DeviceLink())
            {
                await link.StartDeviceAsync();
                var copter = new PrireraCopter(link.Connection, true, true);
                await copter.ConnectAsync();
                // Commands carry the target system, so nothing is sent until the copter has
                // learned it from a heartbeat.
                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.sysid == link.Device.SystemId));

                await copter.SetParamOnceAsync("WPNAV_SPEED", 750f);

                Assert.Equal(750f, link.Device.Parameters["WPNAV_SPEED"]);
                // Another parameter, so that a late answer to the repeated set cannot be taken for
                // the read.
                link.Device.Parameters["WPNAV_ACCEL"] = 500f;
                // GetParamAsync waits up to 5000 ms for the device's answer.
                Assert.Equal(500f, await copter.GetParamAsync("WPNAV_ACCEL", 5000));
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task RebootAsync_IntoBootloader_SendsParam1Of3()
        {
            using (var link = new DeviceLink())
            {
                await link.StartDeviceAsync();
                var copter = new PrireraCopter(link.Connection, true, true);
                await copter.ConnectAsync();
                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.sysid == link.Device.SystemId));

                await copter.RebootAsync(true);

                // TryTake waits up to 5000 ms for a command to reach the device.
                Assert.True(link.Device.Commands.TryTake(out var command, 5000));
                Assert.Equal((ushort)MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN, command.command);
                // In MAVLink's PREFLIGHT_REBOOT_SHUTDOWN, param1 3 asks the autopilot to reboot
                // and stay in its bootloader.
                Assert.Equal(3f, command.param1);
                Assert.Equal(link.Device.SystemId, command.target_system);
                await copter.DisconnectAsync();
            }
        }
    }
}
