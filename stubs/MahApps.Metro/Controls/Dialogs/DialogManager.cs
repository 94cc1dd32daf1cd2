// Stand-in for MahApps.Metro (not served here): DialogManager.ShowMessageAsync, shown as a small modal
// WPF window owned by the given window.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// The message dialog is a separate top-level modal window in this stub, unlike MahApps, which
    /// shows it as an overlay inside the owning MetroWindow.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Shows a modal message dialog and returns the pressed button. The returned task is already
        /// complete: the dialog is modal, so this returns only once the user has answered. Closing the
        /// dialog without a button (Escape, the window's close box) gives Affirmative for a one-button
        /// dialog, Negative for two buttons and Canceled otherwise. Called off the UI thread, it runs
        /// there and waits.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var dispatcher = window?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => ShowMessageAsync(window, title, message, style, settings));
            }
            return Task.FromResult(ShowMessage(window, title, message, style, settings ?? new MetroDialogSettings()));
        }

        private static MessageDialogResult ShowMessage(Window owner, string title, string message,
            MessageDialogStyle style, MetroDialogSettings settings)
        {
            MessageDialogResult result;
            switch (style)
            {
                case MessageDialogStyle.Affirmative:
                    result = MessageDialogResult.Affirmative;
                    break;
                case MessageDialogStyle.AffirmativeAndNegative:
                    result = MessageDialogResult.Negative;
                    break;
                default:
                    result = MessageDialogResult.Canceled;
                    break;
            }

            var dialog = new Window
            {
                Title = title ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 320,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (owner != null && owner.IsVisible)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            dialog.SetResourceReference(Control.BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            dialog.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.ThemeForeground");
            // This stub reads only the button texts, DefaultButtonFocus and
            // CustomResourceDictionary from the settings, unlike MahApps, which also honours
            // others such as the colour scheme and show animation.
            if (settings.CustomResourceDictionary != null)
            {
                dialog.Resources.MergedDictionaries.Add(settings.CustomResourceDictionary);
            }

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };
            Button focused = null;

            void AddButton(string text, MessageDialogResult value)
            {
                var button = new Button
                {
                    Content = text ?? value.ToString(),
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    Padding = new Thickness(10, 3, 10, 3)
                };
                button.Click += (s, e) =>
                {
                    result = value;
                    dialog.Close();
                };
                if (value == settings.DefaultButtonFocus || focused == null)
                {
                    focused = button;
                }
                buttons.Children.Add(button);
            }

            AddButton(settings.AffirmativeButtonText, MessageDialogResult.Affirmative);
            if (style != MessageDialogStyle.Affirmative)
            {
                AddButton(settings.NegativeButtonText, MessageDialogResult.Negative);
            }
            // For AffirmativeAndNegativeAndDoubleAuxiliary this stub shows only the affirmative
            // and negative buttons, unlike MahApps, which adds both auxiliary buttons.
            if (style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary)
            {
                AddButton(settings.FirstAuxiliaryButtonText, MessageDialogResult.FirstAuxiliary);
            }
            focused.IsDefault = true;

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock
            {
                Text = title ?? string.Empty,
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, 10),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 520
            });
            panel.Children.Add(new TextBlock
            {
                Text = message ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 520
            });
            panel.Children.Add(buttons);
            dialog.Content = panel;

            dialog.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    dialog.Close();
                }
            };
            dialog.Loaded += (s, e) => focused.Focus();

            dialog.ShowDialog();
            return result;
        }
    }
}
