/*
 * Exposes two commands that hand connection control to the shared CopterManager: one starts
 * scanning and connecting, the other stops the scan.
 */
using System.Windows.Input;
using PrireRa.UserToolkit.Lib;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace PrireRa.UserToolkit.ViewModels
{
    public class ConnectionViewModel : ViewModelBase
    {
        public ConnectionViewModel(CopterManager copterManager)
        {
            CopterManager = copterManager;

            ConnectCommand = new RelayCommand(() =>
            {
                CopterManager.StartToScanAndConnect(-1);
            });

            // The method group binds to the CopterManager instance passed to the constructor.
            StopConnectionCommand = new RelayCommand(CopterManager.StopScanning);
        }

        public ICommand ConnectCommand { get; private set; }
        
        public CopterManager CopterManager { get; private set; }

        public ICommand StopConnectionCommand { get; private set; }
    }
}
