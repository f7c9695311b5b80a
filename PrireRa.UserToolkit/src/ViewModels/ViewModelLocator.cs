/*
 * Exposes one lazily created shared locator whose ShellViewModel property asks the current
 * CommonServiceLocator for the view model on every read.
 */
#region

using CommonServiceLocator;

#endregion

namespace PrireRa.UserToolkit.ViewModels
{
    public class ViewModelLocator
    {
        private static ViewModelLocator _Instance;

        private ViewModelLocator()
        {
        }

        public static ViewModelLocator Instance
        {
            get { return _Instance ?? (_Instance = new ViewModelLocator()); }
        }

        public ShellViewModel ShellViewModel
        {
            // Whether callers share one instance depends on how ShellViewModel is registered with
            // the service locator.
            get { return ServiceLocator.Current.GetInstance<ShellViewModel>(); }
        }
    }
}
