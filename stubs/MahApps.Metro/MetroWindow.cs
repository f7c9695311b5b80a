// Plain stand-in for MahApps.Metro's MetroWindow, which no registry here serves: the user tool's
// windows derive from it, and it is a plain WPF Window with none of the library's styling.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
