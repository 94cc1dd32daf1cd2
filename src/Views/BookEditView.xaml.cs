using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookEditView.xaml
    /// </summary>
    public partial class BookEditView : UserControl
    {
        public BookEditView()
        {
            // The text boxes and the cover bind by name; the buttons use the commands the shell
            // gives BookEditViewModel.
            InitializeComponent();
        }
    }
}
