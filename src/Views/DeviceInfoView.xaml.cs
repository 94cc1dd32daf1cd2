using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for DeviceInfoView.xaml
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        public DeviceInfoView()
        {
            // Creates Model, Img, Serial and Size, which bind by name to the view model.
            InitializeComponent();
        }
    }
}
