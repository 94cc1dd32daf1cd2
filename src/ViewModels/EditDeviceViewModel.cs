using Caliburn.Micro;
using Kindlian.Data;
using Kindlian.Domain;
using System;
using System.Linq;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a device (EditDeviceView). Device names are unique: OK stays disabled for a
    /// name another device holds.
    /// </summary>
    public class EditDeviceViewModel : EditNameViewModel
    {
        private readonly Device device;

        public EditDeviceViewModel(Device device)
        {
            this.device = device;
            Name = device.Name;
        }

        public override bool CanOK => base.CanOK &&
            !IoC.Get<IKindlianRepository>().Devices.Any(d => d != device && string.Equals(d.Name, Name, StringComparison.OrdinalIgnoreCase));
    }
}
