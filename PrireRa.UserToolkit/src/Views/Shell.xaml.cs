/*
 * The main window turns messenger traffic into modal alert dialogs and appends the assembly
 * version to its title. Each handler passes its dialog through App.Current.InvokeOnUIThread,
 * because messages can arrive from background tasks such as HomeViewModel's firmware download.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;

using AlertMessage = PrireRa.UserToolkit.Messaging.AlertMessage;
using Strings = PrireRa.UserToolkit.Resources.Strings;

namespace PrireRa.UserToolkit.Views
{
    public partial class Shell : MetroWindow
    {
        public Shell()
        {
            InitializeComponent();

            Messenger.Default.Register<NotificationMessageAction>(this, "NotifyAppUpdate", m =>
            {
                App.Current.InvokeOnUIThread(() =>
                {
                    new AlertWindow(Strings.AlertMessage_UpdateInfo, Strings.AlertMessage_UpdateInfo_Title, m.Execute).ShowDialog();
                });
            });

            // Registered without a token, so it receives only AlertMessage sends that carry no
            // token, as HomeViewModel's do.
            Messenger.Default.Register<AlertMessage>(this, m =>
            {
                App.Current.InvokeOnUIThread(() =>
                {
                    new AlertWindow(m.Notification, m.Title, null).ShowDialog();
                });
            });

            Messenger.Default.Register<NotificationMessageAction>(this, "PortOccupied", m =>
            {
                App.Current.InvokeOnUIThread(() =>
                {
                    new AlertWindow(Strings.AlertMessage_PortOccupied, Strings.AlertMessage_PortOccupied_Title, null).ShowDialog();
                    // ShowDialog blocks until the alert closes, so the sender's callback runs only
                    // afterwards.
                    m.Execute();
                });
            });

            Title += string.Format(" v{0}", GetType().Assembly.GetName().Version);
        }
    }
}
