using System.Linq;
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Services;
using Kindlian.USB;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// First page (FirstView): the USB disks plugged in now; pick one to add it as a device, or go to
    /// the library.
    /// </summary>
    public class FirstViewModel : Screen
    {
        private UsbDisk selectedUsbDisk;

        public UsbDiskCollection UsbDiskCollection => IoC.Get<IDeviceService>()?.UsbDisks;

        public UsbDisk SelectedUsbDisk
        {
            get { return selectedUsbDisk; }
            set
            {
                selectedUsbDisk = value;
                NotifyOfPropertyChange(() => SelectedUsbDisk);
            }
        }

        /// <summary>
        /// Shows all books (no collection selected).
        /// </summary>
        public void GotoLibrary()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new CollectionMessage(Messages.SelectCollection, null));
        }

        /// <summary>
        /// As DevicesViewModel.Add, for the selected disk (the first one when none is selected): a new
        /// device goes to the first-connect wizard, a known one is synchronized.
        /// </summary>
        public void SelectDevice()
        {
            var service = IoC.Get<IDeviceService>();
            var disk = SelectedUsbDisk ?? service?.UsbDisks?.FirstOrDefault();
            if (disk == null)
                return;

            var device = service.CreateOrFindDevice(disk);
            IoC.Get<IEventAggregator>().PublishOnUIThread(new DeviceMessage(Messages.AddDevice, device));
        }
    }
}
