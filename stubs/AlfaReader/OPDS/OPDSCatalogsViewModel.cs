// Stand-in for AlfaReader.OPDS.Core (the maker's OPDS module, not served here): instead of browsing
// OPDS catalogs, this screen downloads one book from an address into the download folder and
// announces it with a FileMessage.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace AlfaReader.OPDS.Core
{
    public class OPDSCatalogsViewModel : Screen
    {
        private readonly string downloadFolder;
        private string address;
        private string status;

        public OPDSCatalogsViewModel(string downloadFolder)
        {
            this.downloadFolder = downloadFolder;
            DisplayName = "OPDS";
        }

        /// <summary>
        /// The book's address: http(s), file: or a local path.
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                address = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(CanDownload));
            }
        }

        public string Status
        {
            get => status;
            set
            {
                status = value;
                NotifyOfPropertyChange();
            }
        }

        public bool CanDownload => !string.IsNullOrWhiteSpace(Address);

        public async Task Download()
        {
            try
            {
                var path = await DownloadFileAsync(Address);
                Status = path;
                IoC.Get<IEventAggregator>().PublishOnUIThread(new FileMessage(OPDSMessages.DownloadFile, path));
            }
            catch (Exception ex)
            {
                Status = ex.Message;
            }
        }

        /// <summary>
        /// Saves the file at the address into the download folder under its own name and returns
        /// the saved file's path.
        /// </summary>
        public async Task<string> DownloadFileAsync(string bookAddress)
        {
            var uri = Uri.TryCreate(bookAddress, UriKind.Absolute, out var absolute) ? absolute : new Uri(Path.GetFullPath(bookAddress));
            var name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
            Directory.CreateDirectory(downloadFolder);
            var target = Path.Combine(downloadFolder, string.IsNullOrEmpty(name) ? "book" : name);
            using (var client = new WebClient())
            {
                await client.DownloadFileTaskAsync(uri, target);
            }
            return target;
        }
    }
}
