/*
 * Builds the XAML content, then asks WPF to re-evaluate every command's CanExecute once the view
 * has loaded.
 */
using System.Windows.Input;

namespace Kindlian.Views
{
    /// <summary>
    /// Interaction logic for FirstView.xaml
    /// </summary>
    public partial class FirstView
   {
      public FirstView()
      {
         InitializeComponent();
         Loaded += FirstView_Loaded;
      }
       
      private void FirstView_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Without this, command-bound controls may keep stale enabled states until a later input
         // event triggers a requery.
         CommandManager.InvalidateRequerySuggested();
      }

   }
}
