using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BooksView.xaml
    /// </summary>
    public partial class BooksView : UserControl
    {
        public BooksView()
        {
            // Creates SearchText and MainSnackbar, which Caliburn.Micro binds to view-model
            // members by name.
            InitializeComponent();
        }
    }
}
