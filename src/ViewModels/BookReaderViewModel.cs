// Plain stand-in for the book reader (a renderer of the maker's reader library, not rebuilt): a
// window that shows the book's title and path and opens the file with the system's viewer.
using System;
using System.Diagnostics;
using System.IO;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Data;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Window for one book (IWindowManager.ShowWindow); a new instance per book.
    /// </summary>
    public class BookReaderViewModel : Screen
    {
        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                NotifyOfPropertyChange(() => FilePath);
                NotifyOfPropertyChange(() => Title);
                DisplayName = Title;
            }
        }

        /// <summary>
        /// The library's title of the book at FilePath, or the file name when no book has that path.
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath))
                    return string.Empty;

                var title = IoC.Get<IKindlianRepository>()?.GetBookByPath(FilePath)?.Title;
                return string.IsNullOrWhiteSpace(title) ? Path.GetFileNameWithoutExtension(FilePath) : title;
            }
        }

        public async void OpenWithSystemViewer()
        {
            try
            {
                Process.Start(FilePath);
            }
            catch (Exception ex)
            {
                await ShowMessage.ShowError(ex.Message);
            }
        }
    }
}
