// Stand-in for Caliburn.Micro (not served here): ViewModelBinder (WPF), joining a view to its model:
// DataContext, view attachment, load notifications, close action and the x:Name conventions.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view == null)
            {
                return;
            }

            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
            }

            if (viewModel == null)
            {
                return;
            }

            if (viewModel is IViewAware viewAware)
            {
                viewAware.AttachView(view, context);
            }

            if (viewModel is ViewAware hooks)
            {
                var close = GetCloseAction(view);
                if (close != null)
                {
                    hooks.CloseAction = close;
                }

                if (element != null)
                {
                    WhenLoaded(element, () => hooks.RaiseViewLoaded(view));
                }
            }

            ConventionManager.Apply(viewModel, view);
        }

        /// <summary>Runs the action once, when the element is loaded (now if it already is).</summary>
        internal static void WhenLoaded(FrameworkElement element, Action action)
        {
            if (element.IsLoaded)
            {
                action();
                return;
            }

            RoutedEventHandler handler = null;
            handler = (s, e) =>
            {
                element.Loaded -= handler;
                action();
            };
            element.Loaded += handler;
        }

        /// <summary>A window is closed (with its DialogResult when shown modally); other views have no close action.</summary>
        internal static Action<bool?> GetCloseAction(DependencyObject view)
        {
            if (view is Window window)
            {
                return dialogResult => CloseWindow(window, dialogResult);
            }

            return null;
        }

        internal static void CloseWindow(Window window, bool? dialogResult)
        {
            if (dialogResult != null)
            {
                try
                {
                    // Only a modal window accepts a DialogResult; setting it closes the window.
                    window.DialogResult = dialogResult;
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }

            window.Close();
        }
    }
}
