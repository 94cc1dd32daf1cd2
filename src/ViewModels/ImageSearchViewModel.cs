using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using Kindlian.BingImageSearch;
using Kindlian.Helpers;
using Kindlian.Properties;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Cover search for the book being edited (ImageSearchView): searches Bing with the chosen
    /// filters (kept in Settings.SelectedBImage*) and downloads the chosen picture as the cover.
    /// </summary>
    public class ImageSearchViewModel : Screen
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".ico", ".webp" };

        private readonly BookEditViewModel book;
        private string query;
        private string message;
        private bool isSearching;
        private BingImage selectedResult;

        public ImageSearchViewModel(BookEditViewModel book)
        {
            this.book = book;
            query = ((book?.Title ?? string.Empty) + " " + (book?.Author ?? string.Empty)).Trim();
            Results = new ObservableCollection<BingImage>();
            ImageSearchSizeList = ImageSearchFilter<BImageSize>.All();
            ImageSearchColorList = ImageSearchFilter<BImageColor>.All();
            ImageSearchTypeList = ImageSearchFilter<BImageType>.All();
            ImageSearchPeople = ImageSearchFilter<BImagePeople>.All();
        }

        public string Query
        {
            get { return query; }
            set
            {
                query = value;
                NotifyOfPropertyChange(() => Query);
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        /// <summary>
        /// The search's error or "no results" text; empty otherwise.
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        #region Filters

        // The view binds each list's SelectedItem to its Selected... property.

        public IList<ImageSearchFilter<BImageSize>> ImageSearchSizeList { get; }

        public IList<ImageSearchFilter<BImageColor>> ImageSearchColorList { get; }

        public IList<ImageSearchFilter<BImageType>> ImageSearchTypeList { get; }

        public IList<ImageSearchFilter<BImagePeople>> ImageSearchPeople { get; }

        public ImageSearchFilter<BImageSize> SelectedImageSearchSize
        {
            get { return ImageSearchSizeList.FirstOrDefault(f => Convert.ToInt32(f.Value) == Settings.Default.SelectedBImageSize); }
            set
            {
                if (value == null)
                    return;
                Settings.Default.SelectedBImageSize = Convert.ToInt32(value.Value);
                NotifyOfPropertyChange(() => SelectedImageSearchSize);
            }
        }

        public ImageSearchFilter<BImageColor> SelectedImageSearchColor
        {
            get { return ImageSearchColorList.FirstOrDefault(f => Convert.ToInt32(f.Value) == Settings.Default.SelectedBImageColor); }
            set
            {
                if (value == null)
                    return;
                Settings.Default.SelectedBImageColor = Convert.ToInt32(value.Value);
                NotifyOfPropertyChange(() => SelectedImageSearchColor);
            }
        }

        public ImageSearchFilter<BImageType> SelectedImageSearchType
        {
            get { return ImageSearchTypeList.FirstOrDefault(f => Convert.ToInt32(f.Value) == Settings.Default.SelectedBImageType); }
            set
            {
                if (value == null)
                    return;
                Settings.Default.SelectedBImageType = Convert.ToInt32(value.Value);
                NotifyOfPropertyChange(() => SelectedImageSearchType);
            }
        }

        public ImageSearchFilter<BImagePeople> SelectedImageSearchPeople
        {
            get { return ImageSearchPeople.FirstOrDefault(f => Convert.ToInt32(f.Value) == Settings.Default.SelectedBImagePeople); }
            set
            {
                if (value == null)
                    return;
                Settings.Default.SelectedBImagePeople = Convert.ToInt32(value.Value);
                NotifyOfPropertyChange(() => SelectedImageSearchPeople);
            }
        }

        #endregion

        #region Search

        public ObservableCollection<BingImage> Results { get; }

        public BingImage SelectedResult
        {
            get { return selectedResult; }
            set
            {
                selectedResult = value;
                NotifyOfPropertyChange(() => SelectedResult);
                NotifyOfPropertyChange(() => CanDownloadAsync);
            }
        }

        public bool CanSearch => !isSearching && !string.IsNullOrWhiteSpace(Query);

        public async Task Search()
        {
            isSearching = true;
            NotifyOfPropertyChange(() => CanSearch);
            Message = string.Empty;
            Results.Clear();
            try
            {
                var searcher = new BingImagesSearch();
                var images = await searcher.Search(Query);
                foreach (var image in images)
                    Results.Add(image);

                // The searcher never throws: a failure leaves no results and its text in Message.
                if (Results.Count == 0)
                    Message = string.IsNullOrWhiteSpace(searcher.Message) ? Strings.Strings.NoResults : searcher.Message.Trim();
            }
            finally
            {
                isSearching = false;
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        #endregion

        #region Download

        public bool CanDownloadAsync => SelectedResult != null;

        /// <summary>
        /// Downloads the chosen result as the book's cover and closes the search.
        /// </summary>
        public async Task DownloadAsync()
        {
            if (SelectedResult == null)
                return;

            try
            {
                await DownloadImageAsync(SelectedResult.Url);
                TryClose(true);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }

        /// <summary>
        /// Downloads the picture at url (http, https or file) into the library images folder under a
        /// new name that keeps the picture's extension (".jpg" when the URL has none), sets it as the
        /// edited book's CoverPath and returns its path. A failed download leaves no file behind.
        /// </summary>
        public async Task<string> DownloadImageAsync(string url)
        {
            var uri = new Uri(url);
            var extension = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
            if (!ImageExtensions.Contains(extension))
                extension = ".jpg";

            var target = Path.Combine(IOHelper.KindlianImageDirectory, Guid.NewGuid().ToString("N") + extension);
            try
            {
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(uri, target);
                }
            }
            catch
            {
                if (File.Exists(target))
                    File.Delete(target);
                throw;
            }

            if (book != null)
                book.CoverPath = target;
            return target;
        }

        #endregion
    }

    /// <summary>
    /// One entry of a search filter list: an enum member and its LocalizableDescription text.
    /// </summary>
    public class ImageSearchFilter<T> where T : struct, Enum
    {
        public ImageSearchFilter(T value, string description)
        {
            Value = value;
            Description = description;
        }

        public T Value { get; }

        public string Description { get; }

        public override string ToString() => Description;

        /// <summary>
        /// Every member of T in declaration order, each with its description (its name when it has none).
        /// </summary>
        public static IList<ImageSearchFilter<T>> All()
        {
            return Enum.GetValues(typeof(T)).Cast<T>()
                .Select(v => new ImageSearchFilter<T>(v, Describe(v)))
                .ToList();
        }

        private static string Describe(T value)
        {
            var attribute = typeof(T).GetField(value.ToString())
                .GetCustomAttributes(typeof(LocalizableDescriptionAttribute), false)
                .OfType<LocalizableDescriptionAttribute>()
                .FirstOrDefault();
            var description = attribute?.Description;
            return string.IsNullOrEmpty(description) ? value.ToString() : description;
        }
    }
}
