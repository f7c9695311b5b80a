/*
 * Drives the home page: firmware download with cancellation, parameter download and restoration,
 * and the follow-up configuration after a firmware update. State moves between view models as
 * messenger notifications. NeedToRestoreParams from the firmware update triggers
 * ConfigureAfterUpdateFirmware. This class sends tokens such as FirmwareDownloading,
 * FirmwareDownloaded, ParamSettingsDownloaded and ParamsRestored, plus AlertMessage instances that
 * Shell shows as dialogs. On either path, IsDownloadingParamSettings stays true for the whole
 * download-and-restore sequence and is cleared when that sequence ends through success or a
 * handled exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PrireRa.UserToolkit.Lib;
using PrireRa.UserToolkit.Messaging;
using PrireRa.UserToolkit.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

using AlertMessage = PrireRa.UserToolkit.Messaging.AlertMessage;
using Strings = PrireRa.UserToolkit.Resources.Strings;

namespace PrireRa.UserToolkit.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced by each UpdateFirmware call and read by CancelDownloadFirmware, so a cancel
        /// only reaches the most recent download.
        /// </summary>
        CancellationTokenSource _firmwareCancellationTokenSource;

        public HomeViewModel(CopterManager copterManager, CopterUpdater copterUpdater, ConnectionViewModel connectionViewModel)
        {
            CopterManager = copterManager;
            CopterUpdater = copterUpdater;
            ConnectionViewModel = connectionViewModel;

            UpdateFirmwareCommand = new RelayCommand(UpdateFirmware);
            CancelDownloadFirmwareCommand = new RelayCommand(CancelDownloadFirmware);
            RestoreParamsCommand = new RelayCommand(RestoreParams);

            Messenger.Default.Register<NotificationMessage>(this, "NeedToRestoreParams", m =>
            {
                ConfigureAfterUpdateFirmware();
            });

            // Update info is fetched on a thread-pool thread and not awaited, so construction does
            // not wait for the network, and any exception stays inside the returned task.
            Task.Run(() => CopterUpdater.DownloadUpdateInfoAsync(CancellationToken.None));
        }

        public ICommand CancelDownloadFirmwareCommand { get; private set; }

        public ConnectionViewModel ConnectionViewModel { get; private set; }

        public CopterManager CopterManager { get; private set; }

        public CopterUpdater CopterUpdater { get; }

        bool _IsDownloadingParamSettings;
        public bool IsDownloadingParamSettings
        {
            get { return _IsDownloadingParamSettings; }
            set { Set(ref _IsDownloadingParamSettings, value); }
        }

        public ICommand RestoreParamsCommand { get; private set; }

        public ICommand UpdateFirmwareCommand { get; private set; }

        void CancelDownloadFirmware()
        {
            // The source is null before the first firmware download starts, in which case this
            // does nothing.
            _firmwareCancellationTokenSource?.Cancel();
        }

        async void ConfigureAfterUpdateFirmware()
        {
            while (!CopterManager.Copter.IsConnected) await Task.Delay(300);

            IsDownloadingParamSettings = true;

            bool isParamSettingsDownloaded = false;

            try
            {
                await CopterUpdater.DownloadParamSettingsAsync(CancellationToken.None);
                isParamSettingsDownloaded = true;
            }
            catch (HttpRequestException)
            {
                Messenger.Default.Send(new AlertMessage(Strings.AlertMessage_FailedToDownloadParamSettings));
            }
            
            // Restoration runs only after a successful download; after an HTTP failure, or a
            // parameter that the copter never acknowledges, the user sees the alert and the flag
            // is cleared.
            if (isParamSettingsDownloaded)
            {
                try
                {
                    await CopterUpdater.RestoreParamsAsync();
                    Messenger.Default.Send(new AlertMessage(Strings.AlertMessage_AllComplete));
                    Messenger.Default.Send(new NotificationMessage("飞机已成功恢复出厂参数"), "ParamsRestored");
                }
                catch (TimeoutException)
                {
                    Messenger.Default.Send(new AlertMessage(Strings.Message_WhenUpdate_NoDataReturned, Strings.Message_WhenUpdate_NoDataReturned_Title));
                }
            }

            IsDownloadingParamSettings = false;
        }

        async void RestoreParams()
        {
            // Clears the restoration status before downloading, as FirmwareUpdateViewModel does
            // before it requests the post-update restore.
            CopterUpdater.ClearParamRestorationStatus();

            IsDownloadingParamSettings = true;

            bool isParamSettingsDownloaded = false;
            try
            {
                await CopterUpdater.DownloadParamSettingsAsync(CancellationToken.None);
                isParamSettingsDownloaded = true;
            }
            catch (HttpRequestException)
            {
                Messenger.Default.Send(new AlertMessage(Strings.AlertMessage_FailedToDownloadParamSettings));
            }

            if (isParamSettingsDownloaded)
            {
                // Unlike ConfigureAfterUpdateFirmware, this path sends the ParamSettingsDownloaded
                // notice on a separate task that runs alongside the restore. That task is awaited
                // only after RestoreParamsAsync succeeds, so the completion alert comes after the
                // notice.
                var paramSettingsDownloadedTask = Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send(new NotificationMessage("获取到最新参数设置"), "ParamSettingsDownloaded");
                });

                try
                {
                    await CopterUpdater.RestoreParamsAsync();

                    await paramSettingsDownloadedTask;

                    Messenger.Default.Send(new AlertMessage(Strings.AlertMessage_ParamsRestoreSuccessfully, Strings.AlertMessage_ParamsRestoreSuccessfully_Title));

                    Messenger.Default.Send(new NotificationMessage("飞机已成功恢复出厂参数"), "ParamsRestored");
                }
                catch (TimeoutException)
                {
                    // A parameter that the copter never acknowledged ends the restore.
                    Messenger.Default.Send(new AlertMessage(Strings.Message_WhenUpdate_NoDataReturned, Strings.Message_WhenUpdate_NoDataReturned_Title));
                }
            }

            IsDownloadingParamSettings = false;
        }

        void UpdateFirmware()
        {
            // Captured by the lambda below, so the task and the check after StartNew share one
            // variable.
            bool isFirmwareDownloaded = false;
            // StartNew returns as soon as the async lambda is scheduled; the download and its
            // notifications run without this method waiting.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // A fresh source is created for each call, so an earlier cancel does not
                    // affect a new download.
                    _firmwareCancellationTokenSource = new CancellationTokenSource();
                    var task = CopterUpdater.DownloadFirmwareAsync(_firmwareCancellationTokenSource.Token);
                    await task;
                    if (!task.IsCanceled)
                    {
                        isFirmwareDownloaded = true;
                    }
                }
                catch (HttpRequestException)
                {
                    Messenger.Default.Send(new AlertMessage(Strings.AlertMessage_FailedToDownloadFirmware));
                }
                catch (OperationCanceledException)
                {
                }

                // Both an HTTP failure and a cancellation leave the flag false, so either one
                // sends FirmwareDownloadingCancelled.
                if (isFirmwareDownloaded)
                {
                    Messenger.Default.Send(new NotificationMessage("获取到最新固件"), "FirmwareDownloaded");
                }
                else
                {
                    Messenger.Default.Send(new NotificationMessage("已经取消下载固件"), "FirmwareDownloadingCancelled");
                }
            });

            // Reads the flag as soon as StartNew returns, without waiting for the task, so
            // FirmwareDownloading is sent unless the download has already completed by then.
            if (!isFirmwareDownloaded)
            {
                Messenger.Default.Send(new NotificationMessage("正在下载固件"), "FirmwareDownloading");
            }
        }
    }
}
