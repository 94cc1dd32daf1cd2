using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        public DeviceView()
        {
            // Creates the buttons and context-menu items that Caliburn.Micro wires up by name.
            InitializeComponent();
        }
    }
}
