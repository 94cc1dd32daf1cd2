// Stand-in for MahApps.Metro.SimpleChildWindow (not served here): ChildWindowManager, showing a ChildWindow
// as the content of a small window owned by (and centred on) the given window.
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowManager
    {
        /// <summary>
        /// Shows the dialog and returns a task that completes when it has closed, by
        /// ChildWindow.Close(), IsOpen = false, Escape (CloseByEscape) or the host's close box
        /// (ShowCloseButton). Must be called on the UI thread.
        /// </summary>
        public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog)
        {
            var done = new TaskCompletionSource<object>();
            var host = new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            var owner = window != null && window.IsVisible ? window : null;
            if (owner != null)
            {
                host.Owner = owner;
                host.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            host.SetBinding(Window.TitleProperty, new Binding(nameof(ChildWindow.Title)) { Source = dialog });
            host.SetResourceReference(Control.BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            host.SetResourceReference(Control.ForegroundProperty, "MahApps.Brushes.ThemeForeground");

            var closingByCode = false;
            host.Closing += (s, e) =>
            {
                if (!closingByCode && !dialog.ShowCloseButton)
                {
                    e.Cancel = true;
                }
            };
            host.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape && dialog.CloseByEscape)
                {
                    e.Handled = true;
                    dialog.Close();
                }
            };

            var disabledOwner = owner != null && dialog.IsModal && owner.IsEnabled ? owner : null;
            host.Closed += (s, e) =>
            {
                host.Content = null;
                if (disabledOwner != null)
                {
                    disabledOwner.IsEnabled = true;
                    disabledOwner.Activate();
                }
                dialog.OnClosed();
                done.TrySetResult(null);
            };

            dialog.CloseHost = () =>
            {
                closingByCode = true;
                host.Close();
            };
            dialog.SetCurrentValue(ChildWindow.IsOpenProperty, true);
            host.Content = dialog;
            if (disabledOwner != null)
            {
                disabledOwner.IsEnabled = false;
            }
            host.Show();
            return done.Task;
        }
    }
}
