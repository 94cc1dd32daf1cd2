// Stand-in for Caliburn.Micro (not served here): ViewLocator (WPF), finding the view of a model by
// name: "N.ViewModels.XViewModel" -> "N.Views.XView" (with a context: "N.Views.X.Context").
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>
        /// Returns the model's cached view when it has no parent, else a new instance of the located
        /// view type, else a TextBlock saying that no view was found.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement cached && !(cached is Window))
            {
                var element = cached as FrameworkElement;
                bool hasParent = VisualTreeHelper.GetParent(cached) != null || (element != null && element.Parent != null);
                if (!hasParent)
                {
                    return cached;
                }
            }

            var viewType = LocateTypeForModelType(model.GetType(), displayLocation, context);
            if (viewType == null)
            {
                return new TextBlock { Text = "Cannot find view for " + model.GetType() + "." };
            }

            return (UIElement)Activator.CreateInstance(viewType);
        }

        public static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            var viewName = GetViewName(modelType.FullName, context);
            if (viewName == null)
            {
                return null;
            }

            return AssemblySource.Instance.Concat(new[] { modelType.Assembly })
                .Distinct()
                .Select(a => a.GetType(viewName, false))
                .FirstOrDefault(t => t != null && typeof(UIElement).IsAssignableFrom(t) && !t.IsAbstract);
        }

        internal static string GetViewName(string modelName, object context)
        {
            const string suffix = "ViewModel";
            if (string.IsNullOrEmpty(modelName) || !modelName.EndsWith(suffix, StringComparison.Ordinal))
            {
                return null;
            }

            var name = modelName.Replace(".ViewModels.", ".Views.");
            name = name.Substring(0, name.Length - suffix.Length) + "View";
            if (context != null)
            {
                name = name.Substring(0, name.Length - "View".Length) + "." + context;
            }

            return name;
        }
    }
}
