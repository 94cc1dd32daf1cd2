using MahApps.Metro.SimpleChildWindow;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for EditDeviceView.xaml
    /// </summary>
    public partial class EditDeviceView : ChildWindow
    {
        public EditDeviceView()
        {
            // The name box binds explicitly; OK and Cancel bind to view-model methods by name.
            InitializeComponent();
        }
    }
}
