using System;
using System.Linq;
using System.Threading.Tasks;
using AlfaReader.OPDS.Core;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Helpers;
using Kindlian.Services;
using Kindlian.Views;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// The main window (ShellView): the library and devices panes on the left, the active screen
    /// on the right. It starts the panes on Messages.Init (sent by the licence check) and answers
    /// the messages only the main window can answer.
    /// </summary>
    public class ShellViewModel : Conductor<object>, IHandle<Messages>, IHandle<DeviceMessage>
    {
        private LibraryViewModel libraryViewModel;
        private BooksViewModel booksViewModel;
        private DevicesViewModel devicesViewModel;
        private OPDSCatalogsViewModel opdsCatalogsViewModel;

        public ShellViewModel()
        {
            DisplayName = IoC.Get<IApplicationInfo>()?.Title;
            IoC.Get<IEventAggregator>()?.Subscribe(this);
        }

        public LibraryViewModel LibraryViewModel
        {
            get { return libraryViewModel; }
            set
            {
                libraryViewModel = value;
                NotifyOfPropertyChange(() => LibraryViewModel);
            }
        }

        public BooksViewModel BooksViewModel
        {
            get { return booksViewModel; }
            set
            {
                booksViewModel = value;
                NotifyOfPropertyChange(() => BooksViewModel);
            }
        }

        public DevicesViewModel DevicesViewModel
        {
            get { return devicesViewModel; }
            set
            {
                devicesViewModel = value;
                NotifyOfPropertyChange(() => DevicesViewModel);
            }
        }

        public void Options()
        {
            ActivateItem(IoC.Get<OptionsViewModel>());
        }

        private void ShowBooks()
        {
            if (BooksViewModel != null)
                ActivateItem(BooksViewModel);
        }

        /// <summary>
        /// Loads the repository before anything reads it, then starts the USB watching (the device
        /// service's constructor reads the loaded devices) and the panes.
        /// </summary>
        private void Init()
        {
            IoC.Get<IKindlianRepository>().Load();
            IoC.Get<IDeviceService>();

            LibraryViewModel = IoC.Get<LibraryViewModel>();
            BooksViewModel = IoC.Get<BooksViewModel>();
            DevicesViewModel = new DevicesViewModel();
            ShowBooks();
        }

        public void Handle(Messages message)
        {
            switch (message)
            {
                case Messages.Init:
                    Init();
                    break;

                case Messages.ShowMainView:
                case Messages.ShowBooksView:
                case Messages.ResetActiveItem:
                    ShowBooks();
                    break;

                case Messages.ShowOPDSCatalogs:
                    if (opdsCatalogsViewModel == null)
                        opdsCatalogsViewModel = new OPDSCatalogsViewModel(IOHelper.OPDSPath);
                    ActivateItem(opdsCatalogsViewModel);
                    break;

                case Messages.UpdateTitle:
                    DisplayName = IoC.Get<IApplicationInfo>().Title;
                    break;
            }
        }

        public async void Handle(DeviceMessage message)
        {
            switch (message.Messages)
            {
                case Messages.ShowDeviceInfo:
                    ActivateItem(new DeviceInfoViewModel(message.Device));
                    break;

                case Messages.AddDevice:
                    {
                        // Let the other subscribers see this message first: DevicesViewModel
                        // synchronizes only devices already in the repository, and a new device
                        // is scanned by the wizard below, not synchronized as well.
                        await Task.Yield();

                        var repository = IoC.Get<IKindlianRepository>();
                        if (message.Device == null || repository.Devices.Contains(message.Device))
                            break;

                        // Device names are required and unique (the Devices table's index): a
                        // disk without a label takes its reader's name, a second "Kindle" becomes
                        // "Kindle (2)".
                        var name = string.IsNullOrWhiteSpace(message.Device.Name) ? message.Device.EReader?.Name ?? message.Device.Serial : message.Device.Name;
                        message.Device.Name = name;
                        for (var n = 2; repository.Devices.Any(d => string.Equals(d.Name, message.Device.Name, StringComparison.OrdinalIgnoreCase)); n++)
                            message.Device.Name = $"{name} ({n})";
                        repository.AddDevice(message.Device);
                        repository.Save();
                        await new DeviceFirstViewModel(message.Device).Show(new DeviceFirstView());
                    }
                    break;
            }
        }
    }
}
