/*
 * Closes itself when a "ParamsRestored" notification arrives, unregisters from Messenger on close,
 * and keeps the info text box scrolled to its end.
 */
using System;
using MahApps.Metro.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using PrireRa.UserToolkit;

namespace PrireRa.UserToolkit.Views
{
    public partial class ParamsRestorationWindow : MetroWindow
    {
        public ParamsRestorationWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, "ParamsRestored", true, m => App.Current.InvokeOnUIThread(Close));
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Scrolling to the end on each change keeps the newest appended text visible.
        /// </summary>
        private void ParamsRestorationInfoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParamsRestorationInfoTextBox.ScrollToEnd();
        }
    }
}
