/*
 * Shows a Metro-styled alert with a message and optional title. The confirm button runs an
 * optional action and then closes the window; the cancel button only closes it. Message and
 * ShowCancelButton are dependency properties so the XAML can bind to them.
 */
using System;
using MahApps.Metro.Controls;
using System.Windows;

namespace PrireRa.UserToolkit.Views
{
    public partial class AlertWindow : MetroWindow
    {
        #region DependencyProperties
        /// <summary>
        /// The default is an empty string, so an unset message shows blank text.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(AlertWindow),
                new PropertyMetadata(""));

        /// <summary>
        /// False by default; callers set ShowCancelButton to true to show the cancel button.
        /// </summary>
        public static readonly DependencyProperty ShowCancelButtonProperty =
            DependencyProperty.Register("ShowCancelButton", typeof(bool), typeof(AlertWindow),
                new PropertyMetadata(false));
        #endregion

        public AlertWindow(string message, string title = null, Action confirmAction = null)
        {
            InitializeComponent();
            Message = message;
            // A null title keeps the title set in XAML.
            if (title != null)
                Title = title;
            ConfirmAction = confirmAction;
        }

        public Action ConfirmAction { get; set; }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool ShowCancelButton
        {
            get { return (bool)GetValue(ShowCancelButtonProperty); }
            set { SetValue(ShowCancelButtonProperty, value); }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// The action runs before Close, so if it throws the window stays open.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmAction != null)
            {
                ConfirmAction();
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
