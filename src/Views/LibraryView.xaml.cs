using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView : UserControl
    {
        public LibraryView()
        {
            // Creates the named buttons and SearchText that Caliburn.Micro binds to view-model
            // members.
            InitializeComponent();
          
        }
    }
}
