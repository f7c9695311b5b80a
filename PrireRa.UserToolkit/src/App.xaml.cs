/*
 * WPF application object. The constructor runs Bootstrapper.Initialize, and OnStartup captures the
 * UI thread's synchronization context before base.OnStartup raises the Startup event.
 */
using System;
using System.Threading;
using System.Windows;

namespace PrireRa.UserToolkit
{
    public partial class App : Application
    {
        public App()
        {
            new Bootstrapper().Initialize();
        }

        public static new App Current => (App)Application.Current;

        /// <summary>The UI thread's SynchronizationContext, set at startup; the scan loop waits for it.</summary>
        public SynchronizationContext SyncContext { get; private set; }

        public void InvokeOnUIThread(Action action)
        {
            // BeginInvoke only queues the action. The caller returns at once and does not wait for
            // the action to run on the UI thread.
            Dispatcher.BeginInvoke(action);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            SyncContext = SynchronizationContext.Current;
            base.OnStartup(e);
        }
    }
}
