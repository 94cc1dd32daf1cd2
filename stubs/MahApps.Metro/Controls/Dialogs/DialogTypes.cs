// Stand-in for MahApps.Metro (not served here): message dialog results, styles and settings.
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>The button that closed a message dialog (Canceled: closed without a button).</summary>
    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1,
        FirstAuxiliary
    }

    /// <summary>Which buttons a message dialog shows.</summary>
    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative = 1,
        AffirmativeAndNegativeAndSingleAuxiliary = 2
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";

        public string FirstAuxiliaryButtonText { get; set; }

        /// <summary>The button that is focused and pressed by Enter.</summary>
        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Affirmative;

        /// <summary>Merged into the dialog's resources (styles for its window, text and buttons).</summary>
        public ResourceDictionary CustomResourceDictionary { get; set; }
    }
}
