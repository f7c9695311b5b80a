/*
 * Closes itself when a "ParamsRestored" notification arrives and removes its Messenger
 * registrations on close.
 */
using System;
using MahApps.Metro.Controls;
using GalaSoft.MvvmLight.Messaging;
using PrireRa.UserToolkit;

namespace PrireRa.UserToolkit.Views
{
    public partial class ConfigurationWindow : MetroWindow
    {
        public ConfigurationWindow()
        {
            InitializeComponent();
            // The true argument also delivers messages of types derived from NotificationMessage;
            // Close is marshalled to the UI thread.
            Messenger.Default.Register<NotificationMessage>(this, "ParamsRestored", true, m => App.Current.InvokeOnUIThread(Close));
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister(this);
        }
    }
}
