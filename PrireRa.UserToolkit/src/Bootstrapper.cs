/*
 * Wires the WPF application's lifetime to MvvmLight's SimpleIoc container. The constructor adds an
 * assembly resolver that loads assemblies embedded in this one. Configure registers services, the
 * Shell view and the view models, and points ServiceLocator at the container, so every later
 * ServiceLocator.Current lookup depends on it having run. BootstrapperBase.Initialize hooks the
 * application events before it calls Configure. On startup an asynchronous version check begins,
 * the string resources are localized and the Shell is shown with its view model. On exit and on
 * unhandled exceptions, updater temp files are deleted and any open copter connection is closed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using PrireRa.UserToolkit.Lib;
using PrireRa.UserToolkit.Resources;
using PrireRa.UserToolkit.ViewModels;
using PrireRa.UserToolkit.Views;
using PrireRa.Windows;
using PrireRa.Logging;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

namespace PrireRa.UserToolkit
{
    /// <summary>
    /// A <c>BootstrapperBase</c> implemented using MvvmLight's <c>SimpleIoc</c>. You can inherit from this class, or from
    /// the <c>BootstrapperBase</c> class directly. In the latter case, the IoC implementation used by your Bootstrapper
    /// is up to you.
    /// </summary>
    public class Bootstrapper : BootstrapperBase
    {
        #region Fields
        /// <summary>
        /// SimpleIoc.Default is the shared default container, so these registrations are also
        /// visible to any other code that uses SimpleIoc.Default.
        /// </summary>
        private SimpleIoc _container = SimpleIoc.Default;
        #endregion

        #region Constructor
        public Bootstrapper(bool useApplication = true)
            : base(useApplication)
        {
            // This runs only when normal probing fails to find an assembly, and tries to supply it
            // from a resource embedded in this assembly.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var name = new AssemblyName(e.Name).Name;

                // Returning null leaves System.Windows and satellite ".resources" requests to the
                // runtime's usual failure handling, without searching the embedded resources.
                if (name == "System.Windows" || name.EndsWith(".resources")) return null;

                return LoadAssembly(name);
            };
        }
        #endregion

        #region Methods

        #region Configuration
        /// <summary>
        /// Configure the IoC container for the applications services by registering them with the container and
        /// configuring the <see cref="ServiceLocator"/> with <c>SimpleIoc.Default</c> as the container.
        /// </summary>
        protected override void Configure()
        {
            base.Configure();

            // After this call, ServiceLocator.Current returns the container; the handlers below
            // and the views resolve everything through it.
            ServiceLocator.SetLocatorProvider(() => _container);

            // SimpleIoc hands out one cached instance per unkeyed registration, so every consumer
            // shares the same HttpClient and logger.
            _container.Register(() => new HttpClient());
            _container.Register<ILogger>(() => new LocalFileLogger());

            // These types are built by the container through constructor injection, using the
            // other registrations for their dependencies.
            _container.Register<CopterManager>();
            _container.Register<CopterUpdater>();

            // Views
            _container.Register<Shell>();

            // ViewModels
            _container.Register<ShellViewModel>();
            _container.Register<ConnectionViewModel>();
            _container.Register<HomeViewModel>();
            _container.Register<ParamsRestorationViewModel>();
        }
        #endregion

        #region Handlers
        protected override void OnExit(object sender, EventArgs e)
        {
            base.OnExit(sender, e);

            // Cleanup errors are swallowed during shutdown; if RemoveTempFiles throws,
            // ClearConnection is skipped.
            try
            {
                RemoveTempFiles();
                ClearConnection();
            }
            catch (Exception) { }
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            base.OnStartup(sender, e);

            var logger = ServiceLocator.Current.GetInstance<ILogger>();
            var checker = new UpdateChecker("http://updates.example/tools/ver.php?app=UserToolkit", logger);
            // The callback receives the published version; only when it is newer does a
            // NotifyAppUpdate message go out, carrying an action that opens the download and shuts
            // the application down.
            checker.CheckAsync(ver =>
            {
                var thisVer = GetType().Assembly.GetName().Version;
                // Version compares component by component, so 1.2.10 counts as newer than 1.2.9.
                if (thisVer < ver)
                {
                    // Only recipients registered with the "NotifyAppUpdate" token receive this,
                    // and the action runs only if a recipient invokes it.
                    Messenger.Default.Send(new NotificationMessageAction("NotifyAppUpdate", () =>
                    {
                        System.Diagnostics.Process.Start(
                            "http://updates.example/tools/GHOST2UserToolkit.exe");
                        Application.Shutdown();
                    }), "NotifyAppUpdate");
                }
            });

            // Strings are replaced before the root view is created, so the Shell starts with the
            // localized values.
            UpdateStrings();

            DisplayRootView<Shell, ShellViewModel>();
        }

        /// <summary>
        /// The exception is logged at high priority and then the same cleanup as on exit runs, this
        /// time without a try/catch.
        /// </summary>
        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            base.OnUnhandledException(sender, e);

            var logger = ServiceLocator.Current.GetInstance<ILogger>();
            logger.Log(e.Exception, Priority.High);

            RemoveTempFiles();
            ClearConnection();
        }
        #endregion

        #region Utils
        /// <summary>
        /// Scanning is stopped before the current copter's connection is closed; errors from Close
        /// are ignored.
        /// </summary>
        private static void ClearConnection()
        {
            var cm = ServiceLocator.Current.GetInstance<CopterManager>();
            cm.StopScanning();

            if (cm.Copter != null)
            {
                try
                {
                    cm.Copter.Connection.Close();
                }
                catch { } // Eat exceptions.
            }
        }

        /// <summary>
        /// The resource name is this class's namespace, then ".AssemblyLoadingAndReflection.", the
        /// simple name and ".dll"; a null result tells the runtime the assembly was not found.
        /// </summary>
        private Assembly LoadAssembly(string simpleName)
        {
            // Get manifest resource stream name
            // e.g.: resourceName = "PrireRa.UserToolkit.AssemblyLoadingAndReflection.Newtonsoft.Json.dll";
            var resourceName = GetType().Namespace +
                ".AssemblyLoadingAndReflection." + simpleName + ".dll";

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;

                // The whole resource is read into a buffer sized to the stream length and loaded
                // from memory.
                var ba = new byte[stream.Length];
                stream.Read(ba, 0, ba.Length);
                return Assembly.Load(ba);
            }
        }

        private void RemoveTempFiles()
        {
            // The updater is resolved only if it is registered, so cleanup does not try to build
            // an unregistered type.
            if (_container.IsRegistered<CopterUpdater>())
            {
                var cu = ServiceLocator.Current.GetInstance<CopterUpdater>();
                cu.RemoveTempFiles();
            }
        }

        /// <summary>
        /// Finds the merged dictionary whose source contains "Strings.xaml" and overwrites each key
        /// with the ResourceManager string of the same key for the current UI culture; keys with no
        /// such string become null.
        /// </summary>
        private void UpdateStrings()
        {
            var stringDict = Application.Resources.MergedDictionaries.FirstOrDefault(d => d.Source.OriginalString.Contains("Strings.xaml"));

            foreach (var key in stringDict.Keys.Cast<string>())
            {
                stringDict[key] = Strings.ResourceManager.GetString(key);
            }
        }
        #endregion

        #endregion
    }
}
