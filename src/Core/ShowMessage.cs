/*
 * Shows modal message dialogs over the application's main window through MahApps.Metro's
 * DialogManager and returns the button the user picked. Each static method builds a new
 * MetroDialogSettings that loads the same MetroDialogs.xaml resource dictionary and, where needed,
 * sets button captions from the Strings resources. Only ShowError switches to the UI thread
 * itself. The other methods read Application.Current.MainWindow directly, so they need to be
 * called from the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Kindlian.Strings;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace Kindlian.Core
{
    public class ShowMessage
    {
        public static async Task<MessageDialogResult> ShowDeleteQuestionMessage(string title, string message, string atext, string ntext)
        {
            // The main window is cast with as, so a window that is not a MetroWindow becomes null
            // and is passed to DialogManager as null.
            var window = Application.Current.MainWindow as MetroWindow;
            
            MetroDialogSettings settings = new MetroDialogSettings();
            settings.CustomResourceDictionary =
                new ResourceDictionary() {Source = new Uri("Kindlian.Core;component/Style/MetroDialogs.xaml", UriKind.Relative)};
            settings.AffirmativeButtonText = atext;
            settings.NegativeButtonText = ntext;
            settings.FirstAuxiliaryButtonText = Strings.Strings.Cancel;
            // Initial focus goes to the auxiliary Cancel button, not to the affirmative delete
            // action, so a keyboard user starts on Cancel.
            settings.DefaultButtonFocus = MessageDialogResult.FirstAuxiliary;
            return await DialogManager.ShowMessageAsync(window, title, message,
                MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
        }

        public static async Task<MessageDialogResult> ShowQuestionMessage(string title, string message)
        {
            var window = Application.Current.MainWindow as MetroWindow;

            MetroDialogSettings settings = new MetroDialogSettings();
            settings.CustomResourceDictionary =
                new ResourceDictionary() { Source = new Uri("Kindlian.Core;component/Style/MetroDialogs.xaml", UriKind.Relative) };
            // No captions are set, so both buttons keep the MahApps default texts.
            return await DialogManager.ShowMessageAsync(window, title, message, 
                MessageDialogStyle.AffirmativeAndNegative, settings);
        }

        public static async Task<MessageDialogResult> ShowSimpleMessage(string title, string message)
        {
            var window = Application.Current.MainWindow as MetroWindow;

            MetroDialogSettings settings = new MetroDialogSettings();
            settings.CustomResourceDictionary =
                new ResourceDictionary() { Source = new Uri("Kindlian.Core;component/Style/MetroDialogs.xaml", UriKind.Relative) };
            return await DialogManager.ShowMessageAsync(window, title, message, MessageDialogStyle.Affirmative, settings);
        }

        public static async Task<MessageDialogResult> ShowSimpleMessage2(string title, string message, bool isExpired)
        {
            var window = Application.Current.MainWindow as MetroWindow;

            MetroDialogSettings settings = new MetroDialogSettings();
            settings.CustomResourceDictionary =
                new ResourceDictionary() { Source = new Uri("Kindlian.Core;component/Style/MetroDialogs.xaml", UriKind.Relative) };
            // isExpired changes only the affirmative caption: EnterLicense when true, Ok when
            // false. Callers must tell the three buttons apart by the returned
            // MessageDialogResult, not by their captions.
            settings.AffirmativeButtonText = isExpired ? Strings.Strings.EnterLicense : Strings.Strings.Ok;
            settings.NegativeButtonText = Strings.Strings.Close;
            settings.FirstAuxiliaryButtonText = Strings.Strings.BuyNow;
            settings.DefaultButtonFocus = MessageDialogResult.Affirmative;
     
            return await DialogManager.ShowMessageAsync(window, title, message,
                MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
        }

        public static async Task<MessageDialogResult> ShowError(string exception, string title = null)
        {
            // Negative is returned if the UI-thread lambda never assigns a result.
            MessageDialogResult result = MessageDialogResult.Negative;

            // The dialog runs through Execute.OnUIThreadAsync so ShowError can be called from
            // background threads. The lambda writes result through the closure, and it is read
            // after the await.
            await Execute.OnUIThreadAsync(async () =>
            {
                // Only a null title falls back to Errors.SomethingWrong. An empty string is shown
                // as given.
                if (title == null)
                {
                    title = Errors.SomethingWrong;  
                    
                }
           
                var window = Application.Current.MainWindow as MetroWindow;
             
                MetroDialogSettings settings = new MetroDialogSettings();
                settings.CustomResourceDictionary =
                    new ResourceDictionary()
                        {
                            Source = new Uri("Kindlian.Core;component/Style/MetroDialogs.xaml", UriKind.Relative)
                        };

                // The error text becomes the dialog body, and a single affirmative button closes
                // the dialog.
                result = await DialogManager.ShowMessageAsync(window, title, exception,
                        MessageDialogStyle.Affirmative, settings);
              


            });

            return result;
        }
    }
}
