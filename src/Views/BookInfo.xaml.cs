/*
 * Displays a book's description in a rich text box and keeps it current. The constructor moves the
 * PropertyChanged subscription from the old view model to the new one, so only the current model
 * triggers reloads. ShowDescription then clears the box or loads the text as RTF.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Kindlian.ViewModels;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for BookInfoView.xaml
    /// </summary>
    public partial class BookInfoView : UserControl
    {
        public BookInfoView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                // Unsubscribing stops a replaced view model from still driving this view.
                if (e.OldValue is INotifyPropertyChanged oldModel)
                    oldModel.PropertyChanged -= Model_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newModel)
                    newModel.PropertyChanged += Model_PropertyChanged;
                // This runs on every DataContext swap, so the box never shows a previous book's
                // text.
                ShowDescription();
            };
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null name means all properties changed, so the text reloads then too.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(BookInfoViewModel.DescriptionHtml))
                ShowDescription();
        }

        /// <summary>
        /// Shows the view model's description, which RtfConverter made into RTF.
        /// </summary>
        private void ShowDescription()
        {
            var range = new TextRange(DescriptionRtf.Document.ContentStart, DescriptionRtf.Document.ContentEnd);
            var rtf = (DataContext as BookInfoViewModel)?.DescriptionHtml;
            // A null DataContext, a model of another type, or an empty string all clear the box.
            if (string.IsNullOrEmpty(rtf))
            {
                range.Text = string.Empty;
                return;
            }
            // TextRange.Load reads RTF only from a stream.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(rtf)))
            {
                range.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
