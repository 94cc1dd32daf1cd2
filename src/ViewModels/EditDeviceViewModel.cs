using Kindlian.Domain;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// Name dialog for a device (EditDeviceView). The caller applies Name when DialogResult is true.
    /// </summary>
    public class EditDeviceViewModel : ChildDialogScreen
    {
        private string name;

        public EditDeviceViewModel(Device device)
        {
            Name = device.Name;
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyOfPropertyChange(() => Name);
                NotifyOfPropertyChange(() => CanOK);
            }
        }

        public bool CanOK => !string.IsNullOrWhiteSpace(Name);

        public void OK()
        {
            DialogResult = true;
            Close();
        }
    }
}
