using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using CommonServiceLocator;

namespace PrireRa.UserToolkit
{
    public abstract class BootstrapperBase
    {
        #region Fields
        private readonly bool _useApplication;
        private bool _isInitialized;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useApplication">True if you are running within the context of a <see cref="System.Windows.Application"/>.</param>
        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the current <see cref="Application"/> instance.
        /// </summary>
        protected Application Application { get; set; }
        #endregion

        #region Methods

        #region Setup
        /// <summary>
        /// Kicks off the bootstrapper.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized) return;

            _isInitialized = true;

            if (_useApplication)
            {
                Application = Application.Current;
                PrepareApplication();
            }

            Configure();
        }

        /// <summary>Provides an opportunity to hook into the application object.</summary>
        protected virtual void PrepareApplication()
        {
            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
            Application.Exit += OnExit;
        }

        /// <summary>Override this to add custom configuration code.</summary>
        protected virtual void Configure() { }
        #endregion

        #region IoC
        /// <summary>
        /// Override this to provide an IoC specific implementation.
        /// </summary>
        /// <param name="instance">The instance to perform the injection on.</param>
        protected virtual void BuildUp(object instance) { }

        /// <summary>
        /// Override this to provide an IoC specific implementation
        /// </summary>
        /// <param name="service">The service to locate.</param>
        /// <param name="key">The key to locate.</param>
        /// <returns>The located service.</returns>
        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        /// <summary>
        /// Override this to provide an IoC specific implementation.
        /// </summary>
        /// <param name="service">The service to locate.</param>
        /// <returns>The located services.</returns>
        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Override this to add custom behavior to execute after the application starts.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The args.</param>
        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        /// <summary>
        /// Override this to add custom behavior to execute when the application exits.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The args.</param>
        protected virtual void OnExit(object sender, EventArgs e) { }

        /// <summary>
        /// Override this to add custom behavior for unhandled exceptions.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The args.</param>
        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) { }
        #endregion

        #region Utils

        /// <summary>
        /// Override this to provide your own strategy for locating the assemblies containing types,
        /// which may be injected (especially view models).
        /// </summary>
        /// <returns>An IEnumerable of assemblies.</returns>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }
        #endregion

        #region Activation
        protected void DisplayRootView<TView, TViewModel>()
            where TView : Window
        {
            var window = ServiceLocator.Current.GetInstance<TView>();
            var viewModel = ServiceLocator.Current.GetInstance<TViewModel>();
            window.DataContext = viewModel;
            Application.MainWindow = window;
            window.Show();
        }
        #endregion

        #endregion
    }
}
