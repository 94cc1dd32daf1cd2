using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookInfoView.xaml
    /// </summary>
    public partial class BookInfoView : UserControl
    {
        public BookInfoView()
        {
            // Must run first: Caliburn.Micro later binds the named ViewBook and EditBook buttons.
            InitializeComponent();
        }
    }
}
