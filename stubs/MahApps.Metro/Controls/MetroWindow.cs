// Stand-in for MahApps.Metro (not served here): MetroWindow, here a plain WPF window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>The program's main window type; dialogs are shown over it.</summary>
    public class MetroWindow : Window
    {
    }
}
