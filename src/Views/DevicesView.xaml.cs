using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : UserControl
    {
        public DevicesView()
        {
            // Creates the UsbDiskCollection and Devices lists, which Caliburn.Micro binds by name
            // convention.
            InitializeComponent();
        }
    }
}
