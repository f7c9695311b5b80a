/*
 * Runs a firmware update through CopterUpdater and mirrors its progress for the view. Progress
 * arrives as FirmwareUpdateProgressChangedMessage, and an UpdateSucceeded notification also clears
 * the busy flag. A finished or already current update then sends NeedToRestoreParams, which
 * HomeViewModel handles by downloading and restoring parameters. Dispose must be called to drop
 * the messenger registrations made in the constructor.
 */
using System;
using System.Windows.Input;
using PrireRa.UserToolkit.Lib;
using PrireRa.UserToolkit.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace PrireRa.UserToolkit.ViewModels
{
    public class FirmwareUpdateViewModel : ViewModelBase, IDisposable
    {
        public FirmwareUpdateViewModel(CopterUpdater copterUpdater)
        {
            CopterUpdater = copterUpdater;

            UpdateFirmwareCommand = new RelayCommand(UpdateFirmware);

            Messenger.Default.Register<FirmwareUpdateProgressChangedMessage>(this, m =>
            {
                Percent = m.Percent;
                Status = m.Status;
            });

            Messenger.Default.Register<NotificationMessage>(this, "UpdateSucceeded", m =>
            {
                IsProcessing = false;
            });
        }

        public CopterUpdater CopterUpdater { get; private set; }

        bool _IsProcessing;
        public bool IsProcessing
        {
            get { return _IsProcessing; }
            set { Set(ref _IsProcessing, value); }
        }

        int _Percent;
        public int Percent
        {
            get { return _Percent; }
            set { Set(ref _Percent, value); }
        }

        string _Status;
        public string Status
        {
            get { return _Status; }
            set { Set(ref _Status, value); }
        }

        public ICommand UpdateFirmwareCommand { get; private set; }

        public void Dispose()
        {
            // Removes every registration this instance holds, both handlers above, whatever their
            // token.
            Messenger.Default.Unregister(this);
        }

        async void UpdateFirmware()
        {
            IsProcessing = true;

            // ConfigureAwait(false) lets the rest of this method, including the property changes
            // and the message send, continue on a thread-pool thread.
            var firmwareUpdateResult = await CopterUpdater.UpdateFirmwareAsync().ConfigureAwait(false);

            // UpdateSucceeded clears this too; any other result clears it here.
            IsProcessing = false;

            switch (firmwareUpdateResult)
            {
                // Other results send nothing, so no parameter restoration follows them.
                case FirmwareUpdateResult.AlreadyUpToDate:
                case FirmwareUpdateResult.Succeeded:
                    CopterUpdater.ClearParamRestorationStatus();
                    Messenger.Default.Send(new NotificationMessage("刷固件后要作一些设置"), "NeedToRestoreParams");
                    break;
            }
        }
    }
}
