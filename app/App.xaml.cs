using System.Windows;

namespace Kindlian
{
    /// <summary>
    /// Interaction logic for App.xaml. The start is AppBootstrapper, created as an application
    /// resource.
    /// </summary>
    public partial class App : Application
    {
    }
}
