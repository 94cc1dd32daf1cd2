/*
 * View models for a device details screen and a device list. DeviceInfoViewModel wraps one Device,
 * turns its Collections into a name-sorted view of CollectionViewModel items, and shows sizes as
 * text through FileSizeFormatProvider. FilesTypeViewModel turns per-type byte totals into whole
 * percentages of the device size, and FilesTypeDataCollection holds one such object for binding.
 * DevicesViewModel subscribes to the event aggregator when it is built and wraps the repository's
 * devices in DeviceViewModel items. It handles add, delete and unplug messages, including the
 * AddDevice message that its own Add method publishes.
 */
using AlfaNetSoft.Common;
using Caliburn.Micro;
using Kindlian.Domain;
using Kindlian.USB;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System;
using Microsoft.Win32;
using Kindlian.Utilities;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Services;
using Kindlian.Views;

namespace Kindlian.ViewModels
{
    public class DeviceInfoViewModel : Screen
    {
        #region Members

        #endregion

        public DeviceInfoViewModel(Device device)
        {
            Device = device;
            // Each Collection of the device is wrapped by the factory lambda, which gives one
            // CollectionViewModel per Collection.
            CollectionsViewModels = new SynchronizingCollectionCore<CollectionViewModel, Collection>(device.Collections, c => new CollectionViewModel(c));
            // Live sorting makes the view re-sort an item when its sort property changes, not only
            // when items are added.
            Collections = new CollectionViewSource()
            {
                Source = CollectionsViewModels,
                IsLiveSortingRequested = true
            };
            // The sort uses the property named by Constants.Name, in ascending order.
            Collections.SortDescriptions.Add(new SortDescription(Constants.Name, ListSortDirection.Ascending));
            // The collection gets exactly one FilesTypeViewModel, built for the same device.
            FilesTypeDataCollection = new FilesTypeDataCollection(new FilesTypeViewModel(device));
        }

        #region Properties

        public FilesTypeDataCollection FilesTypeDataCollection { get; set; }

        public Device Device { get; set; }
        public string Name { get { return Device.Name; } }
        public string Serial { get { return Device.Serial; } }

        public Byte[] Image
        {
            get
            {
                // The null-conditional operators return null when the device has no EReader or the
                // EReader has no image.
                return Device.EReader?.Image?.ImageByte;
            }
        }
        public string Type { get { return Device.EReader?.Name; } }
        public string Model { get { return Device.Model; } }
        /// <summary>
        /// The custom "fs" format is read by FileSizeFormatProvider and turns the raw byte count
        /// into size text.
        /// </summary>
        public string Size { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.Size); } }
        public string FreeSpace { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FreeSpace); } }
        public SynchronizingCollectionCore<CollectionViewModel, Collection> CollectionsViewModels { get; private set; }
        public CollectionViewSource Collections { get; private set; }

        public int PDFCount { get { return Device.FilesTypeData.PDFCount; } }
        public int MOBICount { get { return Device.FilesTypeData.MOBICount; } }
        public int TXTCount { get { return Device.FilesTypeData.TXTCount; } }
        public int MUSICCount { get { return Device.FilesTypeData.MUSICCount; } }

        public string PDFSize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FilesTypeData.PDF); } }
        public string MOBISize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FilesTypeData.MOBI); } }
        public string TXTSize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FilesTypeData.TXT); } }
        public string MUSICSize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FilesTypeData.MUSIC); } }
        public string OthersSize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FilesTypeData.Others); } }

        /// <summary>
        /// This gives the same text as FreeSpace, since both format Device.FreeSpace.
        /// </summary>
        public string FREESize { get { return String.Format(new FileSizeFormatProvider(), "{0:fs}", Device.FreeSpace); } }

        public bool IsSyncCollections
        {
            get
            {
                // Unlike Image and Type, this getter requires Device.EReader to be set.
                return Device.EReader.IsSyncCollections;
            }
            set
            {
                 // The value is written straight to the EReader, and then the change is raised so
                 // that bound views read it again.
                 Device.EReader.IsSyncCollections = value;
                NotifyOfPropertyChange(()=> IsSyncCollections);
            }
        }

        public bool IsCanSyncCollections
        {
            get
            {
                return Device.EReader.IsCanSyncCollections;
            }
            set
            {
                Device.EReader.IsCanSyncCollections = value;
                NotifyOfPropertyChange(() => IsCanSyncCollections);
            }
        }


        #endregion
    }

    public class FilesTypeViewModel
    {
        public Device Device { get; set; }
        public FilesTypeViewModel(Device device)
        {
            this.Device = device;
        }
        /// <summary>
        /// The result is a rounded percentage, and any nonzero value is raised to at least 1. For
        /// example, value 3 of total 1000 gives 0.3, which rounds to 0, so 1 is returned.
        /// Math.Round rounds halves to even, so 25 of 1000 gives 2.5, which becomes 2.
        /// </summary>
        private double CalculatePercents(UInt64 value, UInt64 total)
        {
            double res = Math.Round(100.0 * value / total);
            
            if ((res == 0) && (value > 0))
                return 1.0d;

            return res;
        }
        public String Files { get { return Constants.FolderOnDevice; } }
        /// <summary>
        /// Each type is measured against the whole device size, not against the used space.
        /// </summary>
        public int PDF { get { return (int)CalculatePercents(Device.FilesTypeData.PDF, Device.Size); } }
        public int MOBI { get { return (int)CalculatePercents(Device.FilesTypeData.MOBI, Device.Size); } }
        public int TXT { get { return (int)CalculatePercents(Device.FilesTypeData.TXT, Device.Size); } }
        public int MUSIC { get { return (int)CalculatePercents(Device.FilesTypeData.MUSIC, Device.Size); } }
        public int Others { get { return (int)CalculatePercents(Device.FilesTypeData.Others, Device.Size); } }

        /// <summary>
        /// FREE is the remainder after the other five, so all six values add up to exactly 100. For
        /// example, PDF 10 and MOBI 20 with the rest at 0 give FREE 70.
        /// </summary>
        public int FREE { get  { return 100 - Others - MUSIC - TXT - MOBI - PDF; } }
    }

    public class FilesTypeDataCollection:Collection<FilesTypeViewModel>
    {
        public FilesTypeDataCollection()
        {

        }

        public FilesTypeDataCollection(FilesTypeViewModel filesTypeData)
        {
            // The item is added in the constructor, so this overload builds a collection with one
            // item.
            this.Add(filesTypeData);
        }
    }

    public class DevicesViewModel : Screen, IHandle<DeviceMessage>
    {
        #region Members
        #endregion

        #region Constructors


        public DevicesViewModel()
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            // If the container returns no aggregator, nothing subscribes and Handle gets no
            // messages.
            if (eventAggregator != null)
                eventAggregator.Subscribe(this);

            KindlianRepository = IoC.Get<IKindlianRepository>();

            Devices = new CollectionViewSource();
            DevicesViewModels = new SynchronizingCollectionCore<DeviceViewModel, Device>(KindlianRepository.Devices, d => new DeviceViewModel(d));
            Devices.Source = DevicesViewModels;
            Devices.SortDescriptions.Add(new SortDescription(Constants.Name, ListSortDirection.Ascending));
            // Synchronize is called once on each device view model present at construction.
            foreach (var d in DevicesViewModels)
                d.Synchronize();

            FirstViewModel = new FirstViewModel();
        }

        #endregion

        #region Properties

        public FirstViewModel FirstViewModel { get; set; }
        IKindlianRepository KindlianRepository { get; set; }
        public CollectionViewSource Devices { get; private set; }
        public SynchronizingCollectionCore<DeviceViewModel, Device> DevicesViewModels { get; private set; }

        private DeviceViewModel selectedDeviceViewModel;
        public DeviceViewModel SelectedDeviceViewModel
        {
            get { return selectedDeviceViewModel; }
            set
            {
                selectedDeviceViewModel = value;
                // The change is raised with a name string from Constants, so that constant must
                // match the property name.
                NotifyOfPropertyChange(Constants.SelectedDeviceViewModel);
            }
        }

        #endregion

        public void Add()
        {
            IDeviceService service = IoC.Get<IDeviceService>();
            // FirstOrDefault gives null when no USB disk is listed, and that null is passed on to
            // CreateOrFindDevice.
            var usbDisk = service.UsbDisks.FirstOrDefault();
            Device device = service.CreateOrFindDevice(usbDisk);
            // The message goes to every subscriber on the UI thread, and that includes this
            // class's own Handle.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new DeviceMessage(Kindlian.Core.Messages.AddDevice, device));
        }

        public void Handle(DeviceMessage message)
        {
            switch (message.Messages)
            {
                case Kindlian.Core.Messages.AddDevice:
                    {
                        // The device is matched with Equals. If no view model matches, the message
                        // is ignored.
                        var d = DevicesViewModels.FirstOrDefault(vm => vm.Device.Equals(message.Device));
                        if (d != null)
                        {
                            d.IsUnplugged = false;
                            d.Synchronize();
                        }
                    }
                    break;

                case Kindlian.Core.Messages.DeleteDevice:        
                    // The device is deleted and saved before the selection is cleared and
                    // ResetActiveItem is published as a bare value, not wrapped in a
                    // DeviceMessage.
                    KindlianRepository.DeleteDevice(message.Device);
                    KindlianRepository.Save();

                    SelectedDeviceViewModel = null;
                    IoC.Get<IEventAggregator>().PublishOnUIThread(Kindlian.Core.Messages.ResetActiveItem);  
                break;

                case Kindlian.Core.Messages.UnplugDevice:
                    {
                        // Unplugging only sets the flag, so the device view model stays in the
                        // list.
                        var d = DevicesViewModels.FirstOrDefault(vm => vm.Device.Equals(message.Device));
                        if (d != null)
                            d.IsUnplugged = true;
                    }
                    break;
            }
        }
    }
}
