// Stand-in for MahApps.Metro (not served here): MetroWindow, here a plain WPF window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The program's main window type; dialogs are shown over it. Background and foreground follow
    /// the theme brushes, the border shows the primary colour.
    /// </summary>
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            SetResourceReference(ForegroundProperty, "MahApps.Brushes.ThemeForeground");
            SetResourceReference(BorderBrushProperty, "PrimaryHueMidBrush");
            BorderThickness = new Thickness(1);
        }
    }
}
