/*
 * Carries an alert text plus a title for the alert window; a null title falls back to the default
 * alert title resource.
 */
using GalaSoft.MvvmLight.Messaging;

using Strings = PrireRa.UserToolkit.Resources.Strings;

namespace PrireRa.UserToolkit.Messaging
{
    public class AlertMessage : NotificationMessage
    {
        public AlertMessage(string notification, string title = null)
            : base(notification)
        {
            Title = title ?? Strings.AlertView_Title;
        }

        public string Title { get; private set; }
    }
}
