/*
 * The code-behind of this home view opens dialogs in response to Messenger notifications. It shows
 * a download progress window and closes it on cancellation or completion, then opens the firmware
 * update dialog. It also opens the params restoration and configuration windows, both bound to the
 * container's ParamsRestorationViewModel. Every window action is run through
 * App.Current.InvokeOnUIThread, and in design mode no registrations are made.
 */
using System.Windows;
using System.Windows.Controls;
using PrireRa.UserToolkit.Lib;
using PrireRa.UserToolkit.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using PrireRa.UserToolkit;

namespace PrireRa.UserToolkit.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Kept so that the later cancelled and downloaded messages can close the same window.
        /// </summary>
        private FirmwareDownloadWindow _firmwareDownloadWindow;

        public HomeView()
        {
            InitializeComponent();

            if (ViewModelBase.IsInDesignModeStatic) return;

            Messenger.Default.Register<NotificationMessage>(this, "FirmwareDownloading", m => App.Current.InvokeOnUIThread(() =>
            {
                // The dialog shares this view's DataContext, and ShowDialog blocks this handler
                // until the window closes.
                _firmwareDownloadWindow = new FirmwareDownloadWindow { DataContext = DataContext };
                _firmwareDownloadWindow.ShowDialog();
            }));

            Messenger.Default.Register<NotificationMessage>(this, "FirmwareDownloadingCancelled", m =>
            {
                if (_firmwareDownloadWindow != null)
                {
                    App.Current.InvokeOnUIThread(_firmwareDownloadWindow.Close);
                }
            });

            Messenger.Default.Register<NotificationMessage>(this, "FirmwareDownloaded", m => App.Current.InvokeOnUIThread(() =>
            {
                _firmwareDownloadWindow?.Close();
                // Each update gets a fresh view model, disposed by the using block once the modal
                // dialog returns.
                var vm = new FirmwareUpdateViewModel(ServiceLocator.Current.GetInstance<CopterUpdater>());
                using (vm)
                {
                    var window = new FirmwareUpdateWindow { DataContext = vm };
                    window.ShowDialog();
                }
            }));

            Messenger.Default.Register<NotificationMessage>(this, "ParamSettingsDownloaded", m => App.Current.InvokeOnUIThread(() =>
            {
                // SimpleIoc returns the same cached instance each time, so repeated dialogs share
                // one view model's state.
                var paramsVm = ServiceLocator.Current.GetInstance<ParamsRestorationViewModel>();
                var window = new ParamsRestorationWindow { DataContext = paramsVm };
                window.ShowDialog();
            }));

            Messenger.Default.Register<NotificationMessage>(this, "NeedToRestoreParams", m => App.Current.InvokeOnUIThread(() =>
            {
                var paramsVm = ServiceLocator.Current.GetInstance<ParamsRestorationViewModel>();
                var window = new ConfigurationWindow { DataContext = paramsVm };
                window.ShowDialog();
            }));
        }

        /// <summary>
        /// Keyboard focus moves to the update button once the control has loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButton.Focus();
        }
    }
}
