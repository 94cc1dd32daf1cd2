using Kindlian.Domain;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a device (EditDeviceView).
    /// </summary>
    public class EditDeviceViewModel : EditNameViewModel
    {
        public EditDeviceViewModel(Device device)
        {
            Name = device.Name;
        }
    }
}
