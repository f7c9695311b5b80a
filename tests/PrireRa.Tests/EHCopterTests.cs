using PrireRa.Copters;
using PrireRa.Tests.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Tests
{
    /// <summary>
    /// EHCopter as the user tool joins it: new EHCopter(connection, true, true), ConnectAsync(), then
    /// commands; the device is the flight-controller stand-in over UDP.
    /// </summary>
    public class EHCopterTests
    {
        /// <summary>ConnectAsync() uses the standard adaptation, whose frames start with 25.</summary>
        private static async Task<EHCopter> ConnectAsync(DeviceLink link)
        {
            link.Device.StartByte = 25;
            await link.StartDeviceAsync();
            var copter = new EHCopter(link.Connection, true, true) { Id = "udp", Name = "stand-in" };
            await copter.ConnectAsync();
            Assert.True(await DeviceLink.WaitUntilAsync(() => copter.HeartbeatCount > 0));
            return copter;
        }

        [Fact]
        public async Task Connect_CountsHeartbeats_AndDisposeClosesTheLink()
        {
            using (var link = new DeviceLink())
            {
                link.Device.StartByte = 25;
                await link.StartDeviceAsync();
                var copter = new EHCopter(link.Connection, true, true);
                var raised = 0;
                copter.HeartbeatReceived += (s, e) => raised++;

                await copter.ConnectAsync();

                Assert.True(copter.IsConnected);
                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.HeartbeatCount >= 2));
                // The first heartbeats wait on parameter reads before they are raised.
                Assert.True(await DeviceLink.WaitUntilAsync(() => raised >= 1));
                copter.Dispose();
                Assert.False(link.Connection.IsOpen);
            }
        }

        [Fact]
        public async Task SetParamAsync_IsHeldByTheDevice()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                await copter.SetParamAsync("WPNAV_SPEED", 750f, 5000);

                Assert.Equal(750f, link.Device.Parameters["WPNAV_SPEED"]);
                await copter.DisconnectAsync();
                Assert.False(copter.IsConnected);
            }
        }

        [Fact]
        public async Task SetParamAsync_UnansweredParameter_TimesOut()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);
                link.Device.SilentParameters["SYSID_THISMAV"] = true;

                await Assert.ThrowsAsync<TimeoutException>(() => copter.SetParamAsync("SYSID_THISMAV", 3f, 500));
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task WriteMissionListAsync_TakeOffMission_IsAckedHeldAndReadBack()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);
                var received = new List<IMission>();
                copter.MissionItemReceived += (s, e) => received.Add(e.Mission);

                var written = await copter.WriteMissionListAsync(new IMission[] { Mission.CreateInitializeMission(), Mission.CreateTakeOffMission() });

                Assert.Equal(MissionReadWriteResultType.Succeeded, written.Type);
                Assert.Equal(2, link.Device.Mission.Count);
                Assert.Equal((ushort)FlightCommand.TakeOff, link.Device.Mission[1].command);
                Assert.Equal(10f, link.Device.Mission[1].z);

                var read = await copter.ReadMissionListAsync(5000);

                Assert.Equal(MissionReadWriteResultType.Succeeded, read.Type);
                Assert.Equal(new[] { FlightCommand.Waypoint, FlightCommand.TakeOff }, read.Missions.Select(m => m.Command).ToArray());
                Assert.Equal(2, received.Count);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task RebootAsync_IntoBootloader_AsksForTheBootloader()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                await copter.RebootAsync(true);

                Assert.True(link.Device.Commands.TryTake(out var command, 5000));
                Assert.Equal((ushort)MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN, command.command);
                Assert.Equal(3f, command.param1);
                await copter.DisconnectAsync();
            }
        }
    }
}
