/*
 * Holds the copter manager, the updater and the connection view model for its view to bind to; it
 * adds no commands, handlers or state of its own.
 */
using PrireRa.UserToolkit.Lib;
using GalaSoft.MvvmLight;

namespace PrireRa.UserToolkit.ViewModels
{
    public class ParamsRestorationViewModel : ViewModelBase
    {
        public ParamsRestorationViewModel(CopterManager copterManager, CopterUpdater copterUpdater, ConnectionViewModel connectionViewModel)
        {
            CopterManager = copterManager;
            CopterUpdater = copterUpdater;
            ConnectionViewModel = connectionViewModel;
        }

        public ConnectionViewModel ConnectionViewModel { get; private set; }

        public CopterManager CopterManager { get; private set; }

        public CopterUpdater CopterUpdater { get; private set; }
    }
}
