using MahApps.Metro.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml. The main window: the dialogs cast
    /// Application.Current.MainWindow to MetroWindow.
    /// </summary>
    public partial class ShellView : MetroWindow
    {
        public ShellView()
        {
            // The panes and the active screen bind by name to ShellViewModel.
            InitializeComponent();
        }
    }
}
