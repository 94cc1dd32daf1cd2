using System;
using System.IO;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Helpers;
using Microsoft.Win32;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Child dialog (BookEditShellView) that hosts BookEditViewModel and gives it its commands.
    /// BooksViewModel.EditBook copies the edited fields back when DialogResult is true.
    /// </summary>
    public class BookEditShellViewModel : ChildDialogScreen
    {
        public BookEditShellViewModel(BookViewModel book)
        {
            BookEditViewModel = new BookEditViewModel(book);
            BookEditViewModel.OK = new DelegateCommand(o =>
            {
                DialogResult = true;
                Close();
            }, o => !string.IsNullOrWhiteSpace(BookEditViewModel.Title));
            BookEditViewModel.Cancel = new DelegateCommand(o => Cancel());
            BookEditViewModel.SelectImage = new DelegateCommand(o => SelectImage());
            BookEditViewModel.ImageSearch = new DelegateCommand(o => ImageSearch());
        }

        public BookEditViewModel BookEditViewModel { get; }

        /// <summary>
        /// The chosen picture is copied into the library images folder under a new name, and the
        /// copy becomes the cover; the original file is left where it is.
        /// </summary>
        private async void SelectImage()
        {
            var dialog = new OpenFileDialog
            {
                Filter = IOHelper.ImageFilter,
                CheckFileExists = true,
                Multiselect = false
            };
            if (dialog.ShowDialog() != true)
                return;

            try
            {
                var target = Path.Combine(IOHelper.KindlianImageDirectory,
                    Guid.NewGuid().ToString("N") + Path.GetExtension(dialog.FileName));
                File.Copy(dialog.FileName, target);
                BookEditViewModel.CoverPath = target;
            }
            catch (Exception ex)
            {
                await ShowMessage.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Opens the cover search in its own window; a downloaded cover is set on BookEditViewModel.
        /// </summary>
        private void ImageSearch()
        {
            IoC.Get<IWindowManager>().ShowDialog(new ImageSearchViewModel(BookEditViewModel));
        }
    }
}
