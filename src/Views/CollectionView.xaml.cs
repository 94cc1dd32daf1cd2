using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for CollectionView.xaml
    /// </summary>
    public partial class CollectionView : UserControl
    {
        public CollectionView()
        {
            // Only loads the XAML; the grid has no named elements to bind.
            InitializeComponent();
        }
    }
}
