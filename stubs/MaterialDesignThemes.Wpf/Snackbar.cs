// Stand-in for MaterialDesignThemes.Wpf (not served here): Snackbar, a bar that shows the current message
// of its MessageQueue and is collapsed while idle.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class Snackbar : ContentControl, ISnackbarDisplay
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Bottom;
            MinWidth = 288;
            MaxWidth = 568;
            Padding = new Thickness(16, 10, 16, 10);
            Margin = new Thickness(8);
            Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32));
            Foreground = Brushes.White;

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            border.AppendChild(presenter);
            Template = new ControlTemplate(typeof(Snackbar)) { VisualTree = border };

            Loaded += (s, e) => MessageQueue?.Attach(this);
            Unloaded += (s, e) => MessageQueue?.Detach(this);
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        /// <summary>
        /// The message appears at once by switching Visibility, unlike MaterialDesignThemes, whose
        /// Snackbar shows and hides through its IsActive property with a slide animation and can
        /// carry an action button.
        /// </summary>
        void ISnackbarDisplay.ShowMessage(object content)
        {
            Content = content;
            Visibility = Visibility.Visible;
        }

        void ISnackbarDisplay.HideMessage()
        {
            Visibility = Visibility.Collapsed;
            Content = null;
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            (e.OldValue as SnackbarMessageQueue)?.Detach(snackbar);
            if (snackbar.IsLoaded)
            {
                (e.NewValue as SnackbarMessageQueue)?.Attach(snackbar);
            }
        }
    }
}
