/*
 * Keeps a copter's firmware and parameter settings current. It fetches a JSON update description
 * over HTTP, caches it for twenty minutes, and downloads the firmware image and a parameter file
 * into temporary files. UpdateFirmwareAsync flashes the cached image over the copter's serial port
 * on a separate task and reports progress to the UI through messenger messages. RestoreParamsAsync
 * resets RC channel calibration, replays the downloaded name,value lines onto the copter and
 * writes a takeoff mission, exposing its text log and percentage as bindable properties. The
 * download methods must run before the methods that read the temporary files, and RemoveTempFiles
 * deletes those files afterwards.
 */
using PrireRa.Copters;
using PrireRa.Logging;
using PrireRa.UserToolkit.Models;
using PrireRa.UserToolkit.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Newtonsoft.Json;
using px4uploader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.UserToolkit.Lib
{
    using PrireRa.UserToolkit.Messaging;
    using TaskTools.Utilities;

    public class CopterUpdater : ObservableObject
    {
        private const string FirmwareUriBase = "http://updates.example/vs/firmware/";
        /// <summary>
        /// Total number of tries per parameter, counting the first one. Only timeouts are retried.
        /// </summary>
        private const int SetParamAttempts = 10;
        /// <summary>
        /// A cached update description older than this many minutes is fetched again before the
        /// next download.
        /// </summary>
        private const int UpdateInfoExpireMinutes = 20;
        private const string UpdateInfoUri = "http://updates.example/vs/firmware/firmware.php";

        private CopterManager _copterManager;
        /// <summary>
        /// Starts at int.MinValue so any published version counts as newer, which makes the first
        /// DownloadFirmwareAsync call download.
        /// </summary>
        private int _downloadedFirmwareVersion = int.MinValue;
        private string _firmwareFilePath;
        /// <summary>
        /// Stays set for the whole of UpdateFirmwareAsync, so a second call made meanwhile returns
        /// FirmwareUpdateResult.None instead of opening the port twice.
        /// </summary>
        private bool _isUpdatingFirmware;
        /// <summary>
        /// Starts at DateTime.MinValue so the first freshness check treats the cache as expired. It
        /// is stamped only after a fetch succeeds, so a failed fetch is retried on the next call.
        /// </summary>
        private DateTime _lastDownloadUpdateInfoTime = DateTime.MinValue;
        private ILogger _logger;
        private List<Locationwp> _missions = new List<Locationwp>();
        private List<Locationwp> _missionsToWrite = new List<Locationwp>();
        private string _paramSettingsFilePath;
        private string _ParamsRestorationInfo;
        private int _ParamsRestorationPercent;
        private UpdateInfo _UpdateInfo;

        public CopterUpdater(CopterManager copterManager, ILogger logger)
        {
            _copterManager = copterManager;
            _logger = logger;
        }

        /// <summary>
        /// Accumulated log of the restoration steps, one CRLF-terminated line per step. Each step
        /// appends to the previous text, so every append raises a property change for bound views.
        /// </summary>
        public string ParamsRestorationInfo
        {
            get
            {
                return _ParamsRestorationInfo;
            }
            set
            {
                Set(() => ParamsRestorationInfo, ref _ParamsRestorationInfo, value);
            }
        }

        /// <summary>
        /// Restoration progress from 0 to 100. Calibration moves it from 1 to 69, the parameter
        /// file keeps it below 89, and completion sets it to 100.
        /// </summary>
        public int ParamsRestorationPercent
        {
            get
            {
                return _ParamsRestorationPercent;
            }
            set
            {
                Set(() => ParamsRestorationPercent, ref _ParamsRestorationPercent, value);
            }
        }

        public UpdateInfo UpdateInfo
        {
            get
            {
                return _UpdateInfo;
            }
            set
            {
                Set(() => UpdateInfo, ref _UpdateInfo, value);
            }
        }

        /// <summary>
        /// Resets the log to null and the percentage to 0, so a later restoration starts from an
        /// empty display.
        /// </summary>
        public void ClearParamRestorationStatus()
        {
            ParamsRestorationInfo = null;
            ParamsRestorationPercent = 0;
        }

        public async Task DownloadFirmwareAsync(CancellationToken cancellationToken)
        {
            // Refetches when nothing is cached or the last fetch is more than twenty minutes old.
            // For example, after a fetch at 10:00, a call at 10:15 reuses the cache and a call at
            // 10:25 refetches.
            if (UpdateInfo == null || DateTime.Now.AddMinutes(-UpdateInfoExpireMinutes) > _lastDownloadUpdateInfoTime)
            {
                await DownloadUpdateInfoAsync(cancellationToken);
                _lastDownloadUpdateInfoTime = DateTime.Now;
            }

            // Downloads again when the description names a newer version or the earlier temp file
            // is gone, for example after RemoveTempFiles. File.Exists returns false for a null
            // path, so this also covers the first call.
            if (UpdateInfo.version > _downloadedFirmwareVersion || !File.Exists(_firmwareFilePath))
            {
                var url = FirmwareUriBase + UpdateInfo.firmware;
                _firmwareFilePath = GetTempFilePath();
                await DownloadFileAsync(url, _firmwareFilePath, cancellationToken);
                // The version is recorded only after the file is fully written, so a failed or
                // cancelled download is retried next time.
                _downloadedFirmwareVersion = UpdateInfo.version;
            }
        }

        public async Task DownloadParamSettingsAsync(CancellationToken cancellationToken)
        {
            // Unlike the firmware, the parameter file is fetched only while no downloaded copy
            // exists. A newer update description does not replace an existing copy.
            if (!File.Exists(_paramSettingsFilePath))
            {
                if (UpdateInfo == null || DateTime.Now.AddMinutes(-UpdateInfoExpireMinutes) > _lastDownloadUpdateInfoTime)
                {
                    await DownloadUpdateInfoAsync(cancellationToken);
                    _lastDownloadUpdateInfoTime = DateTime.Now;
                }
                var url = FirmwareUriBase + UpdateInfo.param;
                _paramSettingsFilePath = GetTempFilePath();
                await DownloadFileAsync(url, _paramSettingsFilePath, cancellationToken);
            }
        }

        public async Task<UpdateInfo> DownloadUpdateInfoAsync(CancellationToken cancellationToken)
        {
            var str = await DownloadStringAsync(UpdateInfoUri, cancellationToken);
            // The property setter notifies bindings. A body that is not valid JSON throws here,
            // before the cache changes.
            var result = JsonConvert.DeserializeObject<UpdateInfo>(str);
            UpdateInfo = result;
            return result;
        }

        /// <summary>
        /// Deletes whichever temporary files still exist. Both later downloads check File.Exists,
        /// so each fetches again after this call.
        /// </summary>
        public void RemoveTempFiles()
        {
            if (_firmwareFilePath != null && File.Exists(_firmwareFilePath))
            {
                File.Delete(_firmwareFilePath);
            }
            if (_paramSettingsFilePath != null && File.Exists(_paramSettingsFilePath))
            {
                File.Delete(_paramSettingsFilePath);
            }
            _firmwareFilePath = null;
        }

        /// <summary>
        /// Requires DownloadParamSettingsAsync to have produced the parameter file. The steps run
        /// strictly in order, and each parameter write is awaited before the next one starts.
        /// </summary>
        public async Task RestoreParamsAsync()
        {
            ParamsRestorationInfo = "校准通道数据......\r\n";
            ParamsRestorationPercent = 1;
            await this.CalibrateChannelDataAsync();
            // Each line must have the form name,value with a float in invariant-culture format. A
            // line with fewer than two fields throws IndexOutOfRangeException, and a non-numeric
            // value throws FormatException, stopping the restoration at that line.
            string[] paramfile = File.ReadAllLines(_paramSettingsFilePath);
            for (var i = 0; i < paramfile.Length; i++)
            {
                var param = paramfile[i].Split(',');
                ParamsRestorationInfo = ParamsRestorationInfo + param[0] + ":" + param[1] + "\r\n";
                await SetParamAsync(param[0], Single.Parse(param[1], System.Globalization.CultureInfo.InvariantCulture));
                // Maps the file onto the 69 to 89 band. With 10 lines, index 5 gives 69 +
                // (int)(2.0 * 5) = 79 and the last index, 9, gives 87; the final 100 is set after
                // the loop.
                ParamsRestorationPercent = 69 + ((int)(20.0F / paramfile.Length * i));
            }
            ParamsRestorationInfo = ParamsRestorationInfo + "设置起飞......\r\n";
            var copter = _copterManager.Copter;

            copter.MissionItemReceived += this.Copter_MissionItemReceived;
            await this.TrySetTakeoffAsync(copter);
            copter.MissionItemReceived -= this.Copter_MissionItemReceived;

            ParamsRestorationInfo = ParamsRestorationInfo + "全部设置完成......\r\n\r\n";
            ParamsRestorationPercent = 100;
        }

        public async Task<FirmwareUpdateResult> UpdateFirmwareAsync()
        {
            // Reentrancy guard: a call made while another update is in progress returns None at
            // once without touching the port.
            if (_isUpdatingFirmware)
            {
                return FirmwareUpdateResult.None;
            }
            _isUpdatingFirmware = true;
            this.UpdateProgress(0, "Reading Hex File");            
            Firmware fw;
            try
            {
                // A file that cannot be processed as firmware ends the update with Failed before
                // the copter is touched, and the guard is released.
                fw = Firmware.ProcessFirmware(_firmwareFilePath);
            }
            catch (Exception)
            {
                _isUpdatingFirmware = false;
                return FirmwareUpdateResult.Failed;
            }
            try
            {
                // A failure here is only logged, and the update still continues to the reconnect
                // request and flashing.
                await _copterManager.PrepareForFirmwareUpdateAsync();
            }
            catch (Exception ex)
            {
                this._logger.Log(ex, Priority.High);
            }
            // Asks the user, through a notification with the RequestToUnplugAndPlug token, to
            // unplug and replug the copter. The port name is read after this message is sent.
            Messenger.Default.Send(new NotificationMessage(Strings.Message_ReconnectAndClickConfirm), "RequestToUnplugAndPlug");
            string port = _copterManager.CopterPortName;

            // UpdateFirmwareCore blocks on serial I/O and Thread.Sleep for up to about thirty
            // seconds, so it is started as its own task and awaited, leaving the caller's thread
            // unblocked.
            FirmwareUpdateResult result = await Task.Factory.StartNew<FirmwareUpdateResult>(() => this.UpdateFirmwareCore(fw, port));
            // Runs for every result of UpdateFirmwareCore, including Failed and AlreadyUpToDate,
            // before the guard is cleared.
            await _copterManager.RestoreAfterFirmwareUpdateAsync();
            _isUpdatingFirmware = false;
            return result;
        }

        /// <summary>
        /// Writes MIN, MAX and TRIM for channels RC1 to RC8 in three passes. The first pass sets a
        /// wide 0 to 3000 range with trim 0, plus RC5_FUNCTION 0. The next two passes set 1100 to
        /// 1900, with trim 1500 on RC1, RC2, RC4 and RC8 and trim 1100 on RC3, RC5, RC6 and RC7.
        /// The percentage climbs in steps of 3 from 3 to 69.
        /// </summary>
        private async Task CalibrateChannelDataAsync()
        {
            //校准通道数据
            ParamsRestorationInfo = ParamsRestorationInfo + "一次校准通道数据......\r\n";
            await SetParamAsync("RC1_MIN", 0.0F);
            await SetParamAsync("RC1_MAX", 3000.0F);
            await SetParamAsync("RC1_TRIM", 0.0F);
            ParamsRestorationPercent = 3;
            await SetParamAsync("RC2_MIN", 0.0F);
            await SetParamAsync("RC2_MAX", 3000.0F);
            await SetParamAsync("RC2_TRIM", 0.0F);
            ParamsRestorationPercent = 6;

            await SetParamAsync("RC3_MIN", 0.0F);
            await SetParamAsync("RC3_MAX", 3000.0F);
            await SetParamAsync("RC3_TRIM", 0.0F);
            ParamsRestorationPercent = 9;

            await SetParamAsync("RC4_MIN", 0.0F);
            await SetParamAsync("RC4_MAX", 3000.0F);
            await SetParamAsync("RC4_TRIM", 0.0F);
            ParamsRestorationPercent = 12;

            await SetParamAsync("RC5_FUNCTION", 0.0F);
            await SetParamAsync("RC5_MIN", 0.0F);
            await SetParamAsync("RC5_MAX", 3000.0F);
            await SetParamAsync("RC5_TRIM", 0.0F);
            ParamsRestorationPercent = 15;

            await SetParamAsync("RC6_MIN", 0.0F);
            await SetParamAsync("RC6_MAX", 3000.0F);
            await SetParamAsync("RC6_TRIM", 0.0F);
            ParamsRestorationPercent = 18;

            await SetParamAsync("RC7_MIN", 0.0F);
            await SetParamAsync("RC7_MAX", 3000.0F);
            await SetParamAsync("RC7_TRIM", 0.0F);
            ParamsRestorationPercent = 21;

            await SetParamAsync("RC8_MIN", 0.0F);
            await SetParamAsync("RC8_MAX", 3000.0F);
            await SetParamAsync("RC8_TRIM", 0.0F);
            ParamsRestorationInfo = ParamsRestorationInfo + "一次校准通道数据完成......\r\n";
            ParamsRestorationPercent = 24;
            // Pauses two seconds between passes by blocking the current thread rather than
            // awaiting.
            Thread.Sleep(2000);

            ParamsRestorationInfo = ParamsRestorationInfo + "一次遥控器校准完成!\r\n";
            ParamsRestorationInfo = ParamsRestorationInfo + "二次校准通道数据......\r\n";
            await SetParamAsync("RC1_MIN", 1100.0F);
            await SetParamAsync("RC1_MAX", 1900.0F);
            await SetParamAsync("RC1_TRIM", 1500.0F);
            ParamsRestorationPercent = 27;

            await SetParamAsync("RC2_MIN", 1100.0F);
            await SetParamAsync("RC2_MAX", 1900.0F);
            await SetParamAsync("RC2_TRIM", 1500.0F);
            ParamsRestorationPercent = 30;

            await SetParamAsync("RC3_MIN", 1100.0F);
            await SetParamAsync("RC3_MAX", 1900.0F);
            await SetParamAsync("RC3_TRIM", 1100.0F);
            ParamsRestorationPercent = 33;

            await SetParamAsync("RC4_MIN", 1100.0F);
            await SetParamAsync("RC4_MAX", 1900.0F);
            await SetParamAsync("RC4_TRIM", 1500.0F);
            ParamsRestorationPercent = 36;

            await SetParamAsync("RC5_MIN", 1100.0F);
            await SetParamAsync("RC5_MAX", 1900.0F);
            await SetParamAsync("RC5_TRIM", 1100.0F);
            ParamsRestorationPercent = 39;

            await SetParamAsync("RC6_MIN", 1100.0F);
            await SetParamAsync("RC6_MAX", 1900.0F);
            await SetParamAsync("RC6_TRIM", 1100.0F);
            ParamsRestorationPercent = 42;

            await SetParamAsync("RC7_MIN", 1100.0F);
            await SetParamAsync("RC7_MAX", 1900.0F);
            await SetParamAsync("RC7_TRIM", 1100.0F);
            ParamsRestorationPercent = 45;

            await SetParamAsync("RC8_MIN", 1100.0F);
            await SetParamAsync("RC8_MAX", 1900.0F);
            await SetParamAsync("RC8_TRIM", 1500.0F);
            Thread.Sleep(2000);

            //二次校准
            await SetParamAsync("RC1_MIN", 1100.0F);
            await SetParamAsync("RC1_MAX", 1900.0F);
            await SetParamAsync("RC1_TRIM", 1500.0F);
            ParamsRestorationPercent = 48;

            await SetParamAsync("RC2_MIN", 1100.0F);
            await SetParamAsync("RC2_MAX", 1900.0F);
            await SetParamAsync("RC2_TRIM", 1500.0F);
            ParamsRestorationPercent = 51;

            await SetParamAsync("RC3_MIN", 1100.0F);
            await SetParamAsync("RC3_MAX", 1900.0F);
            await SetParamAsync("RC3_TRIM", 1100.0F);
            ParamsRestorationPercent = 54;

            await SetParamAsync("RC4_MIN", 1100.0F);
            await SetParamAsync("RC4_MAX", 1900.0F);
            await SetParamAsync("RC4_TRIM", 1500.0F);
            ParamsRestorationPercent = 57;

            await SetParamAsync("RC5_MIN", 1100.0F);
            await SetParamAsync("RC5_MAX", 1900.0F);
            await SetParamAsync("RC5_TRIM", 1100.0F);
            ParamsRestorationPercent = 60;

            await SetParamAsync("RC6_MIN", 1100.0F);
            await SetParamAsync("RC6_MAX", 1900.0F);
            await SetParamAsync("RC6_TRIM", 1100.0F);
            ParamsRestorationPercent = 63;

            await SetParamAsync("RC7_MIN", 1100.0F);
            await SetParamAsync("RC7_MAX", 1900.0F);
            await SetParamAsync("RC7_TRIM", 1100.0F);
            ParamsRestorationPercent = 66;

            await SetParamAsync("RC8_MIN", 1100.0F);
            await SetParamAsync("RC8_MAX", 1900.0F);
            await SetParamAsync("RC8_TRIM", 1500.0F);

            ParamsRestorationInfo = ParamsRestorationInfo + "二次遥控器校准完成!\r\n";
            ParamsRestorationInfo = ParamsRestorationInfo + "二次校准通道数据完成......\r\n";
            ParamsRestorationPercent = 69;
        }

        private void Copter_MissionItemReceived(object sender, MissionItemReceivedEventArgs e)
        {
        }

        private async Task DownloadFileAsync(string requestUri, string destPath, CancellationToken cancellationToken)
        {
            try
            {
                // The file is created before the status is checked, so a non-success response
                // still leaves a file for the catch to delete. Both using blocks are disposed
                // before the catch runs, so the stream is closed when the delete happens.
                using (var response = await GetHttpClient().GetAsync(requestUri, cancellationToken))
                using (var fs = File.Create(destPath))
                {
                    response.EnsureSuccessStatusCode();
                    await response.Content.CopyToAsync(fs);
                }
            }
            catch
            {
                // A failed download leaves no file behind, so the next call downloads again.
                File.Delete(destPath);
                // Cancellation, HTTP and I/O errors are rethrown with their original stack after
                // the cleanup.
                throw;
            }
        }

        private async Task<string> DownloadStringAsync(string requestUri, CancellationToken cancellationToken)
        {
            using (var response = await GetHttpClient().GetAsync(requestUri, cancellationToken))
            {
                // A non-success status throws HttpRequestException instead of returning an error
                // body as text.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        private HttpClient GetHttpClient()
        {
            // Resolved on every call, so whether all requests share one client depends on how the
            // locator registers HttpClient.
            return ServiceLocator.Current.GetInstance<HttpClient>();
        }

        private string GetTempFilePath()
        {
            // Path.GetTempFileName creates an empty file and returns its path, and
            // DownloadFileAsync's File.Create later overwrites that file.
            return Path.GetTempFileName();
        }

        private async Task SetParamAsync(string paramName, float paramValue)
        {
            var attempts = 0;
            while (true)
            {
                try
                {
                    // Only a TimeoutException is retried; any other exception from the copter
                    // reaches the caller on its first occurrence. ConfigureAwait(false) lets the
                    // continuation run off the captured context.
                    await (this._copterManager.Copter as ICopterActions).SetParamAsync(paramName, paramValue, 1000).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                }
                // After SetParamAttempts timeouts the TimeoutException reaches the caller.
                catch (TimeoutException) when (++attempts < SetParamAttempts)
                {
                    continue;
                }
            }
        }

        private async Task<bool> TrySetTakeoffAsync(ICopter copter)
        {
            var result = await WriteTakeOffWaypointsAsync(copter).ConfigureAwait(continueOnCapturedContext: false);
            // Only a Succeeded result counts; every other result type gives false.
            return result.Type == MissionReadWriteResultType.Succeeded;
        }

        private async Task SetTakeoffAsync(ICopter copter)
        {
            _missionsToWrite.Clear();
            this._missionsToWrite.Add(new Locationwp
            {
                options = 1,
                id = 16,
                p1 = 0,
                p2 = 0.0f,
                p3 = 0.0f,
                p4 = 0.0f,
                alt = 0.0f,
                lat = 23.08456802368164,
                lng = 113.6714096069336
            });
            this._missionsToWrite.Add(new Locationwp
            {
                options = 1,
                id = 22,
                p1 = 0,
                p2 = 0.0f,
                p3 = 0.0f,
                p4 = 0.0f,
                alt = 10.0f,
                lat = 0.0,
                lng = 0.0
            });
            await WriteTakeOffWaypointsAsync(copter).ConfigureAwait(continueOnCapturedContext: false);
        }

        private FirmwareUpdateResult UpdateFirmwareCore(Firmware fw, string port)
        {
            // All connection attempts share one thirty-second window. Once a board has been
            // identified and the progress handler attached, later failures return at once instead
            // of looping.
            var deadline = DateTime.Now.AddSeconds(30);

            while (DateTime.Now < deadline)
            {
                this.UpdateProgress(5, Strings.FirmwareUpdateProgress_Connecting);
                Uploader uploader;
                try
                {
                    // Creating the uploader fails while the board is not yet on the port, so the
                    // loop waits 500 ms and tries again until the deadline.
                    uploader = new px4uploader.Uploader(port, 115200);
                }
                catch (Exception)
                {
                    Thread.Sleep(500);
                    continue;
                }
                try
                {
                    // identify must succeed before the progress handler is attached. On failure
                    // the catch closes the port and the loop retries at once, still bounded by the
                    // deadline.
                    uploader.identify();
                    this.UpdateProgress(10, Strings.FirmwareUpdateProgress_Authentifying);
                    // Maps each phase's 0 to 100 completion onto one overall bar: erase covers 10
                    // to 20, burn 20 to 80 and verify 80 to 90, while any other message shows 85
                    // with the raw text. For example, burn at 50 gives 50 * 60 / 100 + 20 = 50.
                    uploader.ProgressEvent += delegate (double completed, string message)
                    {
                        double percent;
                        string status;
                        if (message == "擦除")
                        {
                            percent = completed * 10.0 / 100.0 + 10.0;
                            status = Strings.FirmwareUpdateProgress_Erasing;
                        }
                        else if (message == "烧写")
                        {
                            percent = completed * 60.0 / 100.0 + 20.0;
                            status = Strings.FirmwareUpdateProgress_Burning;
                        }
                        else if (message == "校验")
                        {
                            percent = completed * 10.0 / 100.0 + 80.0;
                            status = Strings.FirmwareUpdateProgress_Verifying;
                        }
                        else
                        {
                            percent = 85.0;
                            status = message;
                        }
                        this.UpdateProgress((int)percent, status);
                    };
                }
                catch (Exception)
                {
                    uploader.close();
                    continue;
                }
                // Tells listeners on the UploaderFoundCopter token that the board answered, then
                // pauses half a second before the OTP step.
                Messenger.Default.Send<NotificationMessage>(new NotificationMessage("Uploader 已经找到了飞行器"), "UploaderFoundCopter");
                Thread.Sleep(500);
               
                try
                {
                    // OTP checking is set to be skipped, and any failure in this step ends the
                    // update with Failed.
                    uploader.skipotp = true;
                    uploader.verifyotp();
                }
                catch
                {
                    uploader.close();
                    return FirmwareUpdateResult.Failed;
                }
                try
                {
                    // An IOException here yields Failed with a connection-broken alert. Any other
                    // exception reboots the board, sends an UpdateCancelled notification and
                    // returns AlreadyUpToDate.
                    uploader.currentChecksum(fw);
                }
                catch (IOException)
                {
                    uploader.close();
                    Messenger.Default.Send<AlertMessage>(new AlertMessage(Strings.Message_WhenUpdate_ConnectionBroken, Strings.Message_WhenUpdate_ConnectionBroken_Title));
                    return FirmwareUpdateResult.Failed;
                }
                catch
                {
                    uploader.__reboot();
                    uploader.close();
                    Messenger.Default.Send<NotificationMessage>(new NotificationMessage("更新操作已取消。"), "UpdateCancelled");
                    return FirmwareUpdateResult.AlreadyUpToDate;
                }
                try
                {
                    // The finally closes the port on both success and failure, so the error
                    // messages and the success messages below run after the port is released.
                    uploader.upload(fw);
                }
                catch (Exception ex)
                {
                    this.UpdateProgress(90, "ERROR: " + ex.Message);
                    this._logger.Log(ex, Priority.High);
                    Messenger.Default.Send<AlertMessage>(new AlertMessage(Strings.Message_WhenUpdate_Error, null));
                    Messenger.Default.Send<NotificationMessage>(new NotificationMessage("更新操作已取消。"), "UpdateCancelled");
                    return FirmwareUpdateResult.Failed;
                }
                finally
                {
                    uploader.close();
                }
                this.UpdateProgress(100, Strings.FirmwareUpdateProgress_Succeeded);
                Messenger.Default.Send<NotificationMessage>(new NotificationMessage("更新完成。"), "UpdateSucceeded");
                return FirmwareUpdateResult.Succeeded;
            }
            // Reached only when the deadline passes without an identified board, leaving the bar
            // at 8 with a no-response message.
            this.UpdateProgress(8, Strings.Message_WhenUpdate_NoResponseFromBoard);
            Messenger.Default.Send<AlertMessage>(new AlertMessage(Strings.Message_WhenUpdate_NoDataReturned, Strings.Message_WhenUpdate_NoDataReturned_Title));
            Messenger.Default.Send<NotificationMessage>(new NotificationMessage("更新操作已取消。"), "UpdateCancelled");
            return FirmwareUpdateResult.Failed;
        }

        private void UpdateProgress(int percent, string status)
        {
            // The send is marshalled to the UI thread, so recipients get progress there even when
            // UpdateFirmwareCore calls this from its own task.
            App.Current.InvokeOnUIThread(() => Messenger.Default.Send(new FirmwareUpdateProgressChangedMessage(percent, status)));
        }

        private async Task<MissionReadWriteResult> WriteTakeOffWaypointsAsync(ICopter copter)
        {
            // Writes a two-item mission list, the initialize mission first and the takeoff mission
            // second, and returns the copter's result unchanged.
            return await copter.WriteMissionListAsync(new IMission[] { Mission.CreateInitializeMission(), Mission.CreateTakeOffMission() }).ConfigureAwait(false);
        }
    }
}
