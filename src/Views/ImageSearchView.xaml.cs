using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for ImageSearchView.xaml
    /// </summary>
    public partial class ImageSearchView : UserControl
    {
        public ImageSearchView()
        {
            // Creates the search box, filter lists and results, which bind to the view model by
            // name.
            InitializeComponent();
        }
    }
}
