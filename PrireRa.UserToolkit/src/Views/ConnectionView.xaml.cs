/*
 * Code-behind of the connection view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PrireRa.UserToolkit.Views
{
    public partial class ConnectionView : UserControl
    {
        public ConnectionView()
        {
            InitializeComponent();
        }
    }
}
