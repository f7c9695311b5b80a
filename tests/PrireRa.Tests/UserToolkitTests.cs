using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using PrireRa.Logging;
using PrireRa.Tests.Helpers;
using PrireRa.UserToolkit.Lib;
using PrireRa.UserToolkit.Models;
using PrireRa.UserToolkit.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace PrireRa.Tests
{
    /// <summary>
    /// The tool's view models wired as its Bootstrapper wires them, with the update server replaced
    /// by an HTTP stand-in that the HttpClient reaches as its proxy.
    /// </summary>
    public class UserToolkitTests
    {
        /// <summary>
        /// Update info naming fw.px4 and params.txt, which the tool then fetches from the same
        /// /vs/firmware directory.
        /// </summary>
        private const string UpdateInfoJson = "{\"version\":4354,\"date\":\"2016-05-01\",\"content\":\"fixes\",\"firmware\":\"fw.px4\",\"param\":\"params.txt\"}";

        /// <summary>
        /// Swallows every log call; these tests check outcomes through the Messenger instead.
        /// </summary>
        private sealed class NullLogger : ILogger
        {
            public void Log(Exception ex, Priority priority = Priority.High) { }
            public void Log(string message, Category category = Category.Info, Priority priority = Priority.None) { }
        }

        private static HomeViewModel CreateHomeViewModel(string proxyUrl)
        {
            var container = SimpleIoc.Default;
            // Reset drops registrations and instances from earlier tests, so this test's proxy URL
            // is the one built into the client.
            container.Reset();
            ServiceLocator.SetLocatorProvider(() => container);
            container.Register(() => new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxyUrl), UseProxy = true }));
            container.Register<ILogger>(() => new NullLogger());
            container.Register<CopterManager>();
            container.Register<CopterUpdater>();
            container.Register<ConnectionViewModel>();
            container.Register<HomeViewModel>();
            return ServiceLocator.Current.GetInstance<HomeViewModel>();
        }

        /// <summary>
        /// Connects an EHCopter to the stand-in and hands it to the manager: the Windows port scan
        /// cannot run here.
        /// </summary>
        private static async Task<Copters.EHCopter> ConnectCopterAsync(HomeViewModel home, DeviceLink link)
        {
            link.Device.StartByte = 25;
            await link.StartDeviceAsync();
            var copter = new Copters.EHCopter(link.Connection, true, true);
            await copter.ConnectAsync();
            // Reflection sets the manager's Copter to the connected one, in place of the port
            // scan.
            typeof(CopterManager).GetProperty(nameof(CopterManager.Copter)).SetValue(home.CopterManager, copter);
            return copter;
        }

        /// <summary>The token of the first of these notifications that arrives (the handlers are kept alive).</summary>
        private static Task<string> NextOfAsync(object recipient, params string[] tokens)
        {
            var got = new TaskCompletionSource<string>();
            foreach (var token in tokens)
                Messenger.Default.Register<NotificationMessage>(recipient, token, m => got.TrySetResult(token), keepTargetAlive: true);
            return got.Task;
        }

        [Fact]
        public async Task UpdateFirmwareCommand_DownloadsTheFirmware_AndSendsFirmwareDownloaded()
        {
            using (var server = new HttpStandIn(asProxy: true))
            {
                server.Reply("/vs/firmware/firmware.php", UpdateInfoJson);
                // A small JSON body stands in for the firmware image; it is compared verbatim once
                // saved.
                server.Reply("/vs/firmware/fw.px4", "{\"image\":\"\"}");
                var recipient = new object();
                var outcome = NextOfAsync(recipient, "FirmwareDownloaded", "FirmwareDownloadingCancelled");
                var home = CreateHomeViewModel(server.BaseUrl);

                home.UpdateFirmwareCommand.Execute(null);

                Assert.Same(outcome, await Task.WhenAny(outcome, Task.Delay(10000)));
                Assert.Equal("FirmwareDownloaded", await outcome);
                // The download's temp path is a private field, read by reflection to check the
                // saved bytes.
                var path = (string)typeof(CopterUpdater).GetField("_firmwareFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home.CopterUpdater);
                Assert.Equal("{\"image\":\"\"}", File.ReadAllText(path));
                Assert.Equal(4354, home.CopterUpdater.UpdateInfo.version);
                // RemoveTempFiles must delete the downloaded file.
                home.CopterUpdater.RemoveTempFiles();
                Assert.False(File.Exists(path));
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public async Task UpdateFirmwareCommand_HttpFailure_AlertsAndCancels()
        {
            var recipient = new object();
            var alert = new TaskCompletionSource<string>();
            // Registered before the command runs, so the alert cannot be missed.
            Messenger.Default.Register<UserToolkit.Messaging.AlertMessage>(recipient, m => alert.TrySetResult(m.Notification), keepTargetAlive: true);
            var outcome = NextOfAsync(recipient, "FirmwareDownloaded", "FirmwareDownloadingCancelled");
            // Nothing listens at the proxy's port, so every request fails.
            var home = CreateHomeViewModel($"http://127.0.0.1:{FreePorts.Tcp()}/");

            home.UpdateFirmwareCommand.Execute(null);

            Assert.Same(outcome, await Task.WhenAny(outcome, Task.Delay(10000)));
            Assert.Equal("FirmwareDownloadingCancelled", await outcome);
            Assert.Equal("下载固件失败，请检查网络连接。", await alert.Task);
            Messenger.Default.Unregister(recipient);
        }

        [Fact]
        public async Task CancelDownloadFirmwareCommand_DuringTheDownload_SendsFirmwareDownloadingCancelled()
        {
            var release = new TaskCompletionSource<bool>();
            using (var server = new HttpStandIn(asProxy: true))
            {
                server.Reply("/vs/firmware/firmware.php", UpdateInfoJson);
                server.Reply("/vs/firmware/fw.px4", "{\"image\":\"\"}");
                // Hold keeps the firmware request open until release completes, and its task
                // completes when the request arrives, so the cancel lands mid-download.
                var firmwareRequested = server.Hold("/vs/firmware/fw.px4", release.Task);
                var recipient = new object();
                var outcome = NextOfAsync(recipient, "FirmwareDownloaded", "FirmwareDownloadingCancelled");
                var home = CreateHomeViewModel(server.BaseUrl);

                home.UpdateFirmwareCommand.Execute(null);
                Assert.Same(firmwareRequested, await Task.WhenAny(firmwareRequested, Task.Delay(10000)));
                home.CancelDownloadFirmwareCommand.Execute(null);

                Assert.Same(outcome, await Task.WhenAny(outcome, Task.Delay(10000)));
                Assert.Equal("FirmwareDownloadingCancelled", await outcome);
                release.SetResult(true);
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public async Task RestoreParamsCommand_SetsTheFileAndTheRcCalibration_AndWritesTheTakeOffMission()
        {
            using (var server = new HttpStandIn(asProxy: true))
            using (var link = new DeviceLink())
            {
                server.Reply("/vs/firmware/firmware.php", UpdateInfoJson);
                // Three name,value lines; RTL_ALT checks that a fractional value is parsed.
                server.Reply("/vs/firmware/params.txt", "WPNAV_SPEED,750\nRTL_ALT,1500.5\nFS_THR_ENABLE,1\n");
                var recipient = new object();
                var restored = NextOfAsync(recipient, "ParamsRestored");
                var home = CreateHomeViewModel(server.BaseUrl);
                var copter = await ConnectCopterAsync(home, link);

                home.RestoreParamsCommand.Execute(null);

                // The long wait allows for the file's parameters, the RC calibration and the
                // mission write, each done over the link.
                Assert.Same(restored, await Task.WhenAny(restored, Task.Delay(150000)));
                Assert.Equal(750f, link.Device.Parameters["WPNAV_SPEED"]);
                Assert.Equal(1500.5f, link.Device.Parameters["RTL_ALT"]);
                Assert.Equal(1f, link.Device.Parameters["FS_THR_ENABLE"]);
                // Besides the file, the restore writes RC calibration: 1100 and 1900 appear as
                // channel 1's minimum, channel 8's maximum and channel 3's trim.
                Assert.Equal(1100f, link.Device.Parameters["RC1_MIN"]);
                Assert.Equal(1900f, link.Device.Parameters["RC8_MAX"]);
                Assert.Equal(1100f, link.Device.Parameters["RC3_TRIM"]);
                // MAVLink command 16 is NAV_WAYPOINT and 22 is NAV_TAKEOFF; the takeoff item is at
                // height 10.
                Assert.Equal(new ushort[] { 16, 22 }, link.Device.Mission.Select(m => m.command).ToArray());
                Assert.Equal(10f, link.Device.Mission[1].z);
                Assert.Equal(100, home.CopterUpdater.ParamsRestorationPercent);
                Messenger.Default.Unregister(recipient);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task RestoreParamsCommand_ParameterNeverAcknowledged_AlertsNoDataReturned()
        {
            using (var server = new HttpStandIn(asProxy: true))
            using (var link = new DeviceLink())
            {
                server.Reply("/vs/firmware/firmware.php", UpdateInfoJson);
                server.Reply("/vs/firmware/params.txt", "WPNAV_SPEED,750\n");
                var recipient = new object();
                var alert = new TaskCompletionSource<string>();
                Messenger.Default.Register<UserToolkit.Messaging.AlertMessage>(recipient, m => alert.TrySetResult(m.Notification), keepTargetAlive: true);
                var home = CreateHomeViewModel(server.BaseUrl);
                // The device never answers a set of RC1_MIN, so the restore stalls on it.
                link.Device.SilentParameters["RC1_MIN"] = true;
                var copter = await ConnectCopterAsync(home, link);

                home.RestoreParamsCommand.Execute(null);

                Assert.Same(alert.Task, await Task.WhenAny(alert.Task, Task.Delay(60000)));
                Assert.Equal("飞控没有返回数据，请检查连接。", await alert.Task);
                // WPNAV_SPEED from the file is never stored, so the failure on RC1_MIN ends the
                // restore before the file's parameters are written.
                Assert.False(link.Device.Parameters.ContainsKey("WPNAV_SPEED"));
                Messenger.Default.Unregister(recipient);
                await copter.DisconnectAsync();
            }
        }

        [Fact]
        public async Task DownloadParamSettingsAsync_ErrorStatus_ThrowsAndTheNextCallDownloadsAgain()
        {
            using (var server = new HttpStandIn(asProxy: true))
            {
                server.Reply("/vs/firmware/firmware.php", UpdateInfoJson);
                var updater = CreateHomeViewModel(server.BaseUrl).CopterUpdater;

                await Assert.ThrowsAsync<HttpRequestException>(() => updater.DownloadParamSettingsAsync(System.Threading.CancellationToken.None));
                server.Reply("/vs/firmware/params.txt", "WPNAV_SPEED,750\n");
                // The earlier failure must not be remembered: this call fetches the file once a
                // reply exists.
                await updater.DownloadParamSettingsAsync(System.Threading.CancellationToken.None);

                var path = (string)typeof(CopterUpdater).GetField("_paramSettingsFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater);
                Assert.Equal("WPNAV_SPEED,750\n", File.ReadAllText(path));
                updater.RemoveTempFiles();
            }
        }

        [Fact]
        public void UpdateInfo_VersionText_ReadsMajorMinorAndPatch()
        {
            // 4354 is 0x1102, and the expected text matches its hex digits: 1, 1, 02.
            Assert.Equal("1.1.02", new UpdateInfo { version = 4354 }.VersionText);
        }
    }
}
