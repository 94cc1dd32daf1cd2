using MahApps.Metro.SimpleChildWindow;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookEditShellView.xaml
    /// </summary>
    public partial class BookEditShellView : ChildWindow
    {
        public BookEditShellView()
        {
            // The content control shows BookEditView for the shell's BookEditViewModel.
            InitializeComponent();
        }
    }
}
