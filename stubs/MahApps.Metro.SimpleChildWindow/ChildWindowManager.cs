// Stand-in for MahApps.Metro.SimpleChildWindow (not served here): ChildWindowManager, showing a ChildWindow
// as the content of a small window owned by (and centred on) the given window.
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
        /// ChildWindow.Close(), Escape or the host's close box. The owner window is disabled while
        /// it is open. Must be called on the UI thread.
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

            host.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    dialog.Close();
                }
            };

            var disabledOwner = owner != null && owner.IsEnabled ? owner : null;
            host.Closed += (s, e) =>
            {
                host.Content = null;
                if (disabledOwner != null)
                {
                    disabledOwner.IsEnabled = true;
                    disabledOwner.Activate();
                }
                dialog.CloseHost = null;
                done.TrySetResult(null);
            };

            dialog.CloseHost = host.Close;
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
