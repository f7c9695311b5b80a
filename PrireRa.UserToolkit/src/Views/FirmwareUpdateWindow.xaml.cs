/*
 * Firmware update dialog driven by Messenger notifications. It shows an unplug-and-replug alert on
 * request, closes that alert when the uploader finds the copter, and closes itself on success or
 * cancellation. All registrations are removed when it closes.
 */
using System;
using PrireRa.UserToolkit.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace PrireRa.UserToolkit.Views
{
	public partial class FirmwareUpdateWindow : MetroWindow
	{
		/// <summary>
		/// Holds at most one alert; a new request closes the previous alert before showing its
		/// replacement.
		/// </summary>
		private Window _requestToUnplugAndPlugWindow;

		public FirmwareUpdateWindow()
		{
			InitializeComponent();

            // Unlike the other handlers, this one creates and shows windows without marshalling to
            // the UI thread.
            Messenger.Default.Register<NotificationMessage>(this, "RequestToUnplugAndPlug", m =>
			{
			    _requestToUnplugAndPlugWindow?.Close();
			    _requestToUnplugAndPlugWindow = new AlertWindow(m.Notification);
			    _requestToUnplugAndPlugWindow.Show();
			});

			Messenger.Default.Register<NotificationMessage>(this, "UploaderFoundCopter", m =>
			{
			    if (_requestToUnplugAndPlugWindow != null)
			    {
			        App.Current.InvokeOnUIThread(_requestToUnplugAndPlugWindow.Close);
			    }
			});

            Messenger.Default.Register<NotificationMessage>(this, "UpdateSucceeded", m => App.Current.InvokeOnUIThread(Close));

            // Cancellation closes this window and also any alert that is still referenced.
            Messenger.Default.Register<NotificationMessage>(this, "UpdateCancelled", m =>
            {
                App.Current.InvokeOnUIThread(Close);
                if (_requestToUnplugAndPlugWindow != null)
                {
                    App.Current.InvokeOnUIThread(_requestToUnplugAndPlugWindow.Close);
                }
            });
		}

	    protected override void OnClosed(EventArgs e)
	    {
	        base.OnClosed(e);
	        Messenger.Default.Unregister(this);
	    }

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
