using System.Linq;
using System.Windows.Controls;
using Kindlian.ViewModels;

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

        /// <summary>
        /// The jobs act on BooksViewModel.SelectedItems, which only the list's selection fills.
        /// </summary>
        private void Books_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is BooksViewModel viewModel))
                return;

            var selected = Books.SelectedItems.OfType<BookViewModel>().ToList();
            foreach (var item in viewModel.SelectedItems.Except(selected).ToList())
                viewModel.SelectedItems.Remove(item);
            foreach (var item in selected.Except(viewModel.SelectedItems).ToList())
                viewModel.SelectedItems.Add(item);
        }
    }
}
