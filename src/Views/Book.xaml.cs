using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookView.xaml
    /// </summary>
    public partial class BookView : UserControl
    {
        public BookView()
        {
            // Creates the Title block that Caliburn.Micro fills from a same-named view-model
            // property.
            InitializeComponent();
        }
    }
}
