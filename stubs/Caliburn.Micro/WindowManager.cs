// Stand-in for Caliburn.Micro (not served here): WindowManager (WPF), showing a model in a window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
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
        /// Locates and binds the model's view, wraps it in a window when it is not one, applies the
        /// settings, activates the model and joins the window's closing to the model's lifetime.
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

            ApplySettings(window, settings);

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

        /// <summary>Sets the window properties named by the settings' keys.</summary>
        protected virtual void ApplySettings(Window window, IDictionary<string, object> settings)
        {
            if (settings == null)
            {
                return;
            }

            foreach (var pair in settings)
            {
                var property = window.GetType().GetProperties().FirstOrDefault(p => p.Name == pair.Key && p.GetSetMethod() != null);
                if (property == null)
                {
                    continue;
                }

                var value = pair.Value;
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                {
                    var converter = TypeDescriptor.GetConverter(property.PropertyType);
                    value = converter.CanConvertFrom(value.GetType())
                        ? converter.ConvertFrom(null, CultureInfo.InvariantCulture, value)
                        : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
                }

                property.SetValue(window, value, null);
            }
        }

        /// <summary>Asks the model before the window closes and deactivates it when it has closed.</summary>
        private sealed class WindowConductor
        {
            private readonly object model;
            private readonly Window window;
            private readonly Action<bool?> closeAction;
            private bool closeConfirmed;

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

                window.Closing += OnClosing;
                window.Closed += OnClosed;
            }

            private void OnClosing(object sender, CancelEventArgs e)
            {
                if (e.Cancel || closeConfirmed || !(model is IGuardClose guard))
                {
                    return;
                }

                bool answered = false;
                bool allowed = false;
                bool running = true;
                guard.CanClose(canClose =>
                {
                    if (running)
                    {
                        answered = true;
                        allowed = canClose;
                    }
                    else if (canClose)
                    {
                        // The answer came later: close again, this time without asking.
                        window.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            closeConfirmed = true;
                            window.Close();
                        }));
                    }
                });
                running = false;

                e.Cancel = !(answered && allowed);
            }

            private void OnClosed(object sender, EventArgs e)
            {
                window.Closing -= OnClosing;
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
