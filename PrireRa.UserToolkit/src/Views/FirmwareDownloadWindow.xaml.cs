/*
 * Code-behind of a MahApps Metro window that only loads its XAML.
 */
using MahApps.Metro.Controls;

namespace PrireRa.UserToolkit.Views
{
    public partial class FirmwareDownloadWindow : MetroWindow
    {
        public FirmwareDownloadWindow()
        {
            InitializeComponent();
        }
    }
}
