/*
 * A child window that only builds its XAML-defined content when constructed, with no further
 * code-behind logic.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for EditCollectionView.xaml
    /// </summary>
    public partial class EditCollectionView : ChildWindow
    {
        public EditCollectionView()
        {
          
            InitializeComponent();
        }
    }
}
