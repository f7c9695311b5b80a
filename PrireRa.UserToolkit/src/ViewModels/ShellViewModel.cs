/*
 * Chooses which shell page is shown by index and carries a tip text. When CopterManager raises
 * CopterConnected, the page switches from the connection page to the home page.
 */
using PrireRa.UserToolkit.Lib;
using GalaSoft.MvvmLight;

namespace PrireRa.UserToolkit.ViewModels
{
    public class ShellViewModel : ViewModelBase
    {
        /// <summary>
        /// Index values exposed through CurrentPageIndex: 0 is the connection page and 1 the home
        /// page.
        /// </summary>
        const int ConnectionViewPageIndex = 0;
        const int HomeViewPageIndex = 1;

        int _CurrentPageIndex;
        string _Tip;

        public ShellViewModel(CopterManager copterManager, ConnectionViewModel connectionViewModel, HomeViewModel homeViewModel)
        {
            CopterManager = copterManager;
            // The handler stays subscribed for the life of the manager, and nothing here moves the
            // index back to the connection page.
            copterManager.CopterConnected += CopterManager_CopterConnected;

            ConnectionViewModel = connectionViewModel;

            HomeViewModel = homeViewModel;
        }

        public ConnectionViewModel ConnectionViewModel { get; private set; }

        public CopterManager CopterManager { get; private set; }

        public int CurrentPageIndex
        {
            get { return _CurrentPageIndex; }
            set { Set(ref _CurrentPageIndex, value); }
        }

        public HomeViewModel HomeViewModel { get; private set; }

        public string Tip
        {
            get { return _Tip; }

            set { Set(ref _Tip, value); }
        }

        void CopterManager_CopterConnected(object sender, System.EventArgs e)
        {
            CurrentPageIndex = HomeViewPageIndex;
        }

    }
}
