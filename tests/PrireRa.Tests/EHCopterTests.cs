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
            // Returning only once a heartbeat has been counted means each test begins with the
            // copter already hearing the device.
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
                // Dispose alone, without DisconnectAsync, is expected to close the SDK's end of
                // the link.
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
                // Set after connecting, so only this name goes unanswered. The 500 ms limit below
                // must then end as a TimeoutException.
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

                // Two items are written, an initialise mission and then a take-off. The device
                // should hold both, with take-off second at z = 10.
                var written = await copter.WriteMissionListAsync(new IMission[] { Mission.CreateInitializeMission(), Mission.CreateTakeOffMission() });

                Assert.Equal(MissionReadWriteResultType.Succeeded, written.Type);
                Assert.Equal(2, link.Device.Mission.Count);
                Assert.Equal((ushort)FlightCommand.TakeOff, link.Device.Mission[1].command);
                Assert.Equal(10f, link.Device.Mission[1].z);

                var read = await copter.ReadMissionListAsync(5000);

                Assert.Equal(MissionReadWriteResultType.Succeeded, read.Type);
                // The initialise mission reads back as a Waypoint command.
                Assert.Equal(new[] { FlightCommand.Waypoint, FlightCommand.TakeOff }, read.Missions.Select(m => m.Command).ToArray());
                // The handler was attached before the write, so by the end it has seen exactly two
                // items in all.
                Assert.Equal(2, received.Count);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task SetCopterIDAsync_AndSetFCUIDAsync_SendTheIdBytesAsTheyAre()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                await copter.SetCopterIDAsync("ABCDEFGHIJKLMNOPQRSTUVWX");
                await copter.SetFCUIDAsync("FCU-0123456789");

                var ids = new List<string>();
                // The loop stops after two CAN_SET_CPUINFO commands, or when no command arrives
                // within 5 s.
                while (ids.Count < 2 && link.Device.Commands.TryTake(out var command, 5000))
                {
                    if (command.command != (ushort)(byte)MAV_CMD.CAN_SET_CPUINFO)
                        continue;
                    // param1 == 0 marks the six-float form, param2 to param7 (24 bytes). Any other
                    // value is the three-float form (12 bytes). The raw bytes of the floats are
                    // joined back into ASCII.
                    var floats = command.param1 == 0
                        ? new[] { command.param2, command.param3, command.param4, command.param5, command.param6, command.param7 }
                        : new[] { command.param2, command.param3, command.param4 };
                    ids.Add(System.Text.Encoding.ASCII.GetString(floats.SelectMany(BitConverter.GetBytes).ToArray()));
                }
                // The 24-character copter id arrives whole, but the 14-character FCU id arrives as
                // its first 12 bytes, which is what three floats can carry.
                Assert.Equal(new[] { "ABCDEFGHIJKLMNOPQRSTUVWX", "FCU-01234567" }, ids);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task SendDGPSDataAsync_SendsTheWholeMessageIn35BytePackets()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);
                // 50 bytes make two packets: 35 data bytes, then the remaining 15.
                var message = Enumerable.Range(1, 50).Select(i => (byte)i).ToArray();

                await copter.SendDGPSDataAsync(message);

                Assert.True(await DeviceLink.WaitUntilAsync(() => link.Device.Received.Count(f => f.Item1 == mavlink_gps_inject_data_t.MAVLINK_MSG_ID) == 2, 5000));
                var packets = link.Device.Received.Where(f => f.Item1 == mavlink_gps_inject_data_t.MAVLINK_MSG_ID).Select(f => f.Item2).ToArray();
                // The data field follows target_system, target_component and len.
                Assert.Equal(message.Take(35).Concat(new[] { (byte)'B', (byte)'S', (byte)'K' }), packets[0].Skip(3).Take(38));
                // The second packet checks 19 bytes: bytes 36 to 50, then 'B', 'S', 'K' and a zero
                // byte.
                Assert.Equal(message.Skip(35).Concat(new[] { (byte)'B', (byte)'S', (byte)'K', (byte)0 }), packets[1].Skip(3).Take(19));
                await copter.DisconnectAsync();
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public async Task GetLog_LostFirstBlockOrLastBlockFirst_SavesTheWholeLogUnderADefaultName(bool loseFirstBlock, bool lastBlockFirst)
        {
            // Each run gets its own folder under the temp path, which is deleted at the end.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);
                // The values run from 1 to 251. No byte is zero and the pattern does not repeat
                // every 256 bytes, so a block that is missing or in the wrong place shows as a
                // mismatch.
                var log = Enumerable.Range(0, 500).Select(i => (byte)(i % 251 + 1)).ToArray();
                link.Device.Logs[3] = log;
                if (loseFirstBlock)
                    link.Device.LostLogBlocks[0] = true;
                link.Device.LastLogBlockFirst = lastBlockFirst;

                // The 20 s token bounds the download in both cases of the theory.
                var path = await copter.GetLog(new LogFileListItem { Id = 3, Size = (uint)log.Length }, folder, cts: new System.Threading.CancellationTokenSource(20000));

                Assert.NotNull(path);
                // GetLog picks the file name itself, but the file must go in the given folder.
                Assert.Equal(folder, System.IO.Path.GetDirectoryName(path));
                Assert.Equal(log, System.IO.File.ReadAllBytes(path));
                await copter.DisconnectAsync();
            }
            System.IO.Directory.Delete(folder, true);
        }

        [Fact]
        public async Task InfoBits_BatteryCommunicationBit_IsAFailureOnlyWhenSet()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                // bms_info = 0 first sets the normal state. The event handler is attached only
                // after that state is seen, so only the change to 2 is counted.
                link.Device.Send(new mavlink_info_bits_t { bms_info = 0 });
                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.BMS.ErrorsInfo.IsBatteryCommunicationFailure == Models.BMSAlarmLevelType.Noraml, 5000));
                var raised = 0;
                copter.BatteryErrorOccurred += (s, e) => raised++;
                link.Device.Send(new mavlink_info_bits_t { bms_info = 2 });

                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.BMS.ErrorsInfo.IsBatteryCommunicationFailure == Models.BMSAlarmLevelType.BatteryCommunicationFailure, 5000));
                Assert.True(copter.BMS.HasBmsError);
                Assert.Equal(1, raised);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task BcuInfo_BootTimes_AreReadAsMicroseconds()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                // BCU 0 arrives as an STG message and BCU 1 as a PRIRERA message. 5,000,000 µs and
                // 7,000,000 µs must read back as 5 s and 7 s.
                link.Device.Send(new mavlink_stg_bcu_info_t { INDEX = 0, time_usec = 5000000 });
                link.Device.Send(new mavlink_prirera_bms_bcu_t { index = 1, time_usec = 7000000 });

                var bcus = copter.StgBcuInfo.BcuCollection;
                Assert.True(await DeviceLink.WaitUntilAsync(() => bcus[0].BootTimeSpan != TimeSpan.Zero && bcus[1].BootTimeSpan != TimeSpan.Zero, 5000));
                Assert.Equal(TimeSpan.FromSeconds(5), bcus[0].BootTimeSpan);
                Assert.Equal(TimeSpan.FromSeconds(7), bcus[1].BootTimeSpan);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task SysStatus_HealthyVisualNavigationUnits_AreNotMarkedBad()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);
                // Unit 0 starts out marked bad, so the test can show that a healthy status clears
                // the mark.
                copter.VisNavs[0].IsBadHealthy = true;

                // 3u << 30 enables bits 30 and 31, but only bit 30 is healthy. Unit 0 (bit 30) is
                // therefore healthy, while unit 1 (bit 31) is installed and unhealthy.
                link.Device.Send(new mavlink_sys_status_t { onboard_control_sensors_enabled = 3u << 30, onboard_control_sensors_health = 1u << 30 });

                // Unit 1 becoming installed shows that the message has been processed.
                Assert.True(await DeviceLink.WaitUntilAsync(() => copter.VisNavs[1].IsInstalled, 5000));
                Assert.False(copter.VisNavs[0].IsBadHealthy);
                Assert.True(copter.VisNavs[1].IsBadHealthy);
                await copter.DisconnectAsync();
            }
        }

        /// <summary>Unanswered commands end after 10 s; the second of two must not leave the first pending.</summary>
        [Fact]
        public async Task DoNewCameraCommandAsync_TwoUnansweredQueries_BothEnd()
        {
            using (var link = new DeviceLink())
            {
                var copter = await ConnectAsync(link);

                // Both commands are started before either is awaited, so they are pending at the
                // same time.
                var first = copter.DoNewCameraCommandAsync(0, NewCameraCommand.RequestState);
                var second = copter.DoNewCameraCommandAsync(1, NewCameraCommand.RequestState);

                var both = Task.WhenAll(first, second);
                // The 15 s delay leaves room past the per-command limit. If the delay wins, one
                // command never ended.
                Assert.Same(both, await Task.WhenAny(both, Task.Delay(15000)));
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
                // For a reboot into the bootloader, param1 is expected to be 3.
                Assert.Equal(3f, command.param1);
                await copter.DisconnectAsync();
            }
        }
    }
}
