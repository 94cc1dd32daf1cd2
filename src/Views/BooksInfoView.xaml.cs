using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BooksInfoView.xaml
    /// </summary>
    public partial class BooksInfoView : UserControl
    {
        public BooksInfoView()
        {
            // Loads the XAML; Caliburn.Micro binds the Books list by naming convention.
            InitializeComponent();
        }
    }
}
