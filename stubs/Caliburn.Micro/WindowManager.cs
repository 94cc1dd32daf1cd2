// Stand-in for Caliburn.Micro (not served here): WindowManager (WPF), showing a model in a window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, context, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, context, settings).Show();
        }

        /// <summary>
        /// Locates and binds the model's view, wraps it in a window when it is not one, activates the
        /// model and deactivates it when the window has closed. Settings are ignored: no caller passes any.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    DataContext = rootModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }

            if (rootModel is IHaveDisplayName && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            {
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Source = rootModel, Mode = BindingMode.OneWay });
            }

            var owner = InferOwner(window);
            if (owner != null)
            {
                window.Owner = owner;
            }
            else if (window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            new WindowConductor(rootModel, window);
            (rootModel as IActivate)?.Activate();
            return window;
        }

        /// <summary>The active window of the application, else its main window; never the window itself.</summary>
        protected virtual Window InferOwner(Window window)
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            var owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            return owner != null && owner != window && owner.IsVisible ? owner : null;
        }

        /// <summary>Deactivates the model when its window has closed.</summary>
        private sealed class WindowConductor
        {
            private readonly object model;
            private readonly Window window;
            private readonly Action<bool?> closeAction;

            public WindowConductor(object model, Window window)
            {
                this.model = model;
                this.window = window;
                if (model is ViewAware hooks)
                {
                    // TryClose on the model closes this window.
                    closeAction = dialogResult => ViewModelBinder.CloseWindow(window, dialogResult);
                    hooks.CloseAction = closeAction;
                }

                window.Closed += OnClosed;
            }

            private void OnClosed(object sender, EventArgs e)
            {
                window.Closed -= OnClosed;
                (model as IDeactivate)?.Deactivate(true);
                if (model is ViewAware hooks && hooks.CloseAction == closeAction)
                {
                    hooks.CloseAction = null;
                }
            }
        }
    }
}
