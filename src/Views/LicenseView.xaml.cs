/*
 * A child window holding license content, whose buy button forwards to the static
 * OptionsViewModel.BuyNow.
 */
using Kindlian.ViewModels;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : ChildWindow
    {
        public LicenseView()
        {
            InitializeComponent();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // A static call, so it works whatever DataContext this window has.
            OptionsViewModel.BuyNow();
        }
    }
}
