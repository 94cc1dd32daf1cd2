using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookReaderView.xaml (the plain stand-in for the book reader).
    /// </summary>
    public partial class BookReaderView : UserControl
    {
        public BookReaderView()
        {
            InitializeComponent();
        }
    }
}
