using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Kindlian.Core;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl
    {
        public OptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Back to the books pane; the shell answers ShowMainView.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.ShowMainView);
        }
    }
}
