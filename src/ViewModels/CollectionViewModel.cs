/*
 * Wraps one Collection for display and editing, showing its name, its device and a cached book
 * count, and exposing commands to edit it, delete it, or publish a remove-book request for it.
 * Editing and creation both open an EditCollectionViewModel dialog; only after the dialog closes
 * with a positive result is the name written back and the repository resolved through IoC saved.
 * The instance subscribes to the event aggregator on construction, so UpdateStatistic messages
 * recount the books.
 */
namespace Kindlian.ViewModels
{
    using Caliburn.Micro;
    using Data;
    using Domain;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Views;

    public class CollectionViewModel : Screen, IHandle<Core.Messages>
    {
        private Collection _collection;

        public CollectionViewModel(Collection collection)
        {
            // When IoC returns no aggregator the subscription is skipped, so Handle is never
            // called and BooksCount keeps its constructor value.
            IoC.Get<IEventAggregator>()?.Subscribe(this);
            Collection = collection;
            // The collection and its Books list must be non-null here, or construction throws.
            BooksCount = Collection.Books.Count;
            // The command only publishes a message carrying this collection on the UI thread; any
            // removal happens in whatever handles that message.
            Remove = new DelegateCommand(o => IoC.Get<IEventAggregator>().PublishOnUIThread(new Core.CollectionMessage(Core.Messages.RemoveBookFromCollection,
                Collection)));
            EditCollection = new DelegateCommand(async o => await EditCollectionTask());
            RemoveCollection = new DelegateCommand(async o => await RemoveCollectionTask());
        }

        #region Properties

        public Collection Collection
        {
            get { return _collection; }
            set { _collection = value; }
        }

        public string Name
        {
            get { return Collection.Name; }
            set
            {
                // Writes straight through to the wrapped Collection; this view model keeps no
                // separate copy.
                Collection.Name = value;
                NotifyOfPropertyChange(()=>Name);
            }
        }

        public Device Device
        {
            get { return Collection.Device; }
            set
            {
                Collection.Device = value;
                NotifyOfPropertyChange(()=>Device);
            }
        }

        public string DeviceName
        {
            get
            {
                if (Device == null)
                {
                    // A collection without a device gets this localized text instead of a device
                    // name.
                    return Strings.Strings.UseOnEveryDevice;
                }
                return Device.Name;
            }
        }

        public ICommand EditCollection { get; set; }
        /// <summary>
        /// Task wrapper for async/await
        /// </summary>
        public async Task EditCollectionTask()
        {
            var vm = new EditCollectionViewModel(Collection);
            // The handler runs after the dialog finishes closing, so a cancelled dialog leaves the
            // name and the repository untouched.
            vm.ViewClosingFinished += (o, e) =>
            {
                if (vm.DialogResult)
                {
                    // Going through the Name setter raises the change notification for bound views
                    // before the save.
                    Name = vm.Name;
                    IoC.Get<IKindlianRepository>().Save();
                }
            };
            await vm.Show(new EditCollectionView());
        }

        public ICommand Remove { get; set; }
        public ICommand RemoveCollection { get; set; }

        public async Task RemoveCollectionTask()
        {
            // Asks for confirmation, showing the name in quotes, for example "Fiction"; dialog
            // resources come from a relative ru-RU localization dictionary.
            var result =
                await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow,
                    Strings.Strings.RemoveCollection, 
                    @"""" + Name + @"""", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                    {
                        CustomResourceDictionary =
                                new ResourceDictionary
                                {
                                    Source = new Uri("../Resources/Localization/ru-RU.xaml", UriKind.Relative)
                                }
                    });
            // Only an affirmative answer removes and saves; this view model itself stays alive and
            // still holds the removed collection.
            if (result == MessageDialogResult.Affirmative)
            {
                IoC.Get<IKindlianRepository>().RemoveCollection(Collection);
                IoC.Get<IKindlianRepository>().Save();
            }
        }

        public static async Task<CollectionViewModel> AddNewCollection()
        {
            // Creates a collection that has no device.
            return await AddNewCollection(null);
        }

        public static async Task<CollectionViewModel> AddNewCollection(Device device)
        {
            var kindlianRepository = IoC.Get<IKindlianRepository>();
            // Starts with a single-space name placeholder; device may be null.
            var collection = new Collection() {Name = " ", Device = device};
            var vm = new EditCollectionViewModel(collection);
            vm.ViewClosingFinished += (o, e) =>
            {
                if (vm.DialogResult)
                {
                    // A null result from the uniqueness check means no clash, so only then is the
                    // collection added and saved.
                    if (kindlianRepository.CheckUniqueCollectionName(device, vm.Name) == null)
                    {
                        collection.Name = vm.Name;
                        kindlianRepository.AddCollection(collection, device);
                        kindlianRepository.Save();
                    }
                    else
                    {
                        var window = Application.Current.MainWindow as MetroWindow;
                        var mdsettings = new MetroDialogSettings()
                        {
                            CustomResourceDictionary =
                                    new ResourceDictionary
                                    {
                                        Source = new Uri("../Resources/Localization/ru-RU.xaml", UriKind.Relative)
                                    }
                        };
                        // The error dialog is not awaited, so the close handler returns before it
                        // is dismissed.
                        DialogManager.ShowMessageAsync(window, Strings.Strings.CollectionExists, 
                            Strings.Strings.CollectionAlreadyExists, MessageDialogStyle.Affirmative, mdsettings);
                    }
                }
            };
            await vm.Show(new EditCollectionView());
            // Returns null whatever the dialog outcome; a created collection reaches callers only
            // through the repository.
            return null;
        }

        #endregion
        #region Handlers
        public int BooksCount
        {
            get { return bookCount; }
            set
            {
                // Skipping equal values avoids raising redundant change notifications.
                if (bookCount != value)
                {
                    bookCount = value;
                    NotifyOfPropertyChange(()=>BooksCount);
                }
            }
        }

        private int bookCount;

        public void Handle(Core.Messages message)
        {
            // Other message kinds are ignored; the count is recomputed from the live Books list.
            if (message == Core.Messages.UpdateStatistic)
            {
                BooksCount = Collection.Books.Count;
            }
        }

        #endregion

        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public void SelectCollection()
        {

        }
    }
}
