// Stand-in for Caliburn.Micro (not served here): the x:Name conventions (WPF). A named element is
// joined to the view-model method of that name (its default event) or else to the property of that
// name (the element's main property). An existing binding on that property is never replaced.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Caliburn.Micro
{
    /// <summary>
    /// Caliburn.Micro's ConventionManager is public and lets element conventions be added or
    /// replaced; this stub is internal and keeps one fixed set of conventions in the code below.
    /// </summary>
    internal static class ConventionManager
    {
        private static readonly DependencyProperty ActionConventionProperty = DependencyProperty.RegisterAttached(
            "ActionConvention", typeof(ActionConvention), typeof(ConventionManager), new PropertyMetadata(null));

        private static DataTemplate viewTemplate;

        /// <summary>An item template showing each item through View.Model (its located view).</summary>
        private static DataTemplate ViewTemplate
        {
            get
            {
                if (viewTemplate == null)
                {
                    var factory = new FrameworkElementFactory(typeof(ContentControl));
                    factory.SetBinding(View.ModelProperty, new Binding());
                    factory.SetValue(Control.IsTabStopProperty, false);
                    factory.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
                    viewTemplate = new DataTemplate { VisualTree = factory };
                    viewTemplate.Seal();
                }

                return viewTemplate;
            }
        }

        public static void Apply(object viewModel, DependencyObject view)
        {
            foreach (var element in GetNamedElements(view))
            {
                if (!ApplyAction(element, viewModel))
                {
                    ApplyProperty(element, viewModel);
                }
            }
        }

        /// <summary>
        /// The named elements below the root: logical tree, context menus and the visual tree outside
        /// control templates; elements that carry their own model are not descended into.
        /// </summary>
        private static List<FrameworkElement> GetNamedElements(DependencyObject root)
        {
            var found = new List<FrameworkElement>();
            var seen = new HashSet<DependencyObject> { root };
            var pending = new Queue<DependencyObject>(Children(root));
            while (pending.Count > 0)
            {
                var node = pending.Dequeue();
                if (!seen.Add(node))
                {
                    continue;
                }

                if (node is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                {
                    found.Add(element);
                }

                if (node.ReadLocalValue(View.ModelProperty) == DependencyProperty.UnsetValue)
                {
                    foreach (var child in Children(node))
                    {
                        pending.Enqueue(child);
                    }
                }
            }

            return found;
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject node)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
            {
                yield return child;
            }

            if (node is FrameworkElement element && element.ContextMenu != null)
            {
                yield return element.ContextMenu;
            }

            if (node is Visual && !(node is Control))
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                {
                    yield return VisualTreeHelper.GetChild(node, i);
                }
            }
        }

        private static bool ApplyAction(FrameworkElement element, object viewModel)
        {
            if (ActionInvoker.FindMethod(viewModel.GetType(), element.Name, 1) == null)
            {
                return false;
            }

            if (element.ReadLocalValue(Message.AttachProperty) != DependencyProperty.UnsetValue)
            {
                return true;
            }

            var eventInfo = ActionInvoker.GetDefaultEvent(element);
            if (eventInfo == null)
            {
                return false;
            }

            // Stored on the element so that binding the view again only changes the target.
            var convention = (ActionConvention)element.GetValue(ActionConventionProperty);
            if (convention == null)
            {
                convention = new ActionConvention(element);
                element.SetValue(ActionConventionProperty, convention);
                ActionInvoker.AddHandler(element, eventInfo, convention.OnEvent);
            }

            convention.SetTarget(viewModel);
            return true;
        }

        private static void ApplyProperty(FrameworkElement element, object viewModel)
        {
            var property = GetProperty(viewModel.GetType(), element.Name);
            if (property == null)
            {
                return;
            }

            var path = property.Name;
            bool writable = property.GetSetMethod() != null;
            var twoWay = writable ? BindingMode.TwoWay : BindingMode.OneWay;
            switch (element)
            {
                case TextBox _:
                    SetBinding(element, TextBox.TextProperty, path, twoWay, null, UpdateSourceTrigger.PropertyChanged);
                    return;
                case TextBlock _:
                    SetBinding(element, TextBlock.TextProperty, path, BindingMode.OneWay);
                    return;
                case ToggleButton _:
                    SetBinding(element, ToggleButton.IsCheckedProperty, path, twoWay);
                    return;
                case Image _:
                    // The converter lets byte[] and string values show as images in this stub;
                    // Caliburn.Micro's own Image convention binds Source without adding a
                    // converter.
                    SetBinding(element, Image.SourceProperty, path, BindingMode.OneWay, ImageSourceValueConverter.Instance);
                    return;
                case RangeBase range:
                    SetBinding(element, RangeBase.ValueProperty, path, range is ProgressBar ? BindingMode.OneWay : twoWay);
                    return;
                case ItemsControl items:
                    ApplyItemsControl(items, viewModel, property);
                    return;
                case ContentControl content:
                    if (IsPlainType(property.PropertyType))
                    {
                        SetBinding(element, ContentControl.ContentProperty, path, BindingMode.OneWay);
                    }
                    else if (BindingOperations.GetBindingBase(content, ContentControl.ContentProperty) == null)
                    {
                        SetBinding(element, View.ModelProperty, path, BindingMode.OneWay);
                    }

                    return;
            }

            // No convention for the type: a dependency property named like the view-model property,
            // else the element's content property.
            var type = element.GetType();
            var target = FindDependencyProperty(type, property.Name);
            if (target == null)
            {
                var content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
                target = content?.Name == null ? null : FindDependencyProperty(type, content.Name);
            }

            if (target != null && !target.ReadOnly)
            {
                SetBinding(element, target, path, writable ? BindingMode.Default : BindingMode.OneWay);
            }
        }

        private static void ApplyItemsControl(ItemsControl items, object viewModel, PropertyInfo property)
        {
            bool isViewSource = typeof(CollectionViewSource).IsAssignableFrom(property.PropertyType)
                || GetValue(property, viewModel) is CollectionViewSource;
            SetBinding(items, ItemsControl.ItemsSourceProperty, isViewSource ? property.Name + ".View" : property.Name, BindingMode.OneWay);

            if (items is Selector)
            {
                var selected = FindSelectedProperty(viewModel.GetType(), property.Name);
                if (selected != null)
                {
                    var mode = selected.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay;
                    SetBinding(items, Selector.SelectedItemProperty, selected.Name, mode);
                }
            }

            if (!(items is DataGrid) && !(items is TabControl) && items.ItemTemplate == null && items.ItemTemplateSelector == null
                && string.IsNullOrEmpty(items.DisplayMemberPath) && !HasPlainItems(property.PropertyType))
            {
                items.ItemTemplate = ViewTemplate;
            }
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, string path, BindingMode mode,
            IValueConverter converter = null, UpdateSourceTrigger trigger = UpdateSourceTrigger.Default)
        {
            if (BindingOperations.GetBindingBase(element, property) == null)
            {
                var binding = new Binding(path) { Mode = mode, Converter = converter, UpdateSourceTrigger = trigger };
                BindingOperations.SetBinding(element, property, binding);
            }
        }

        /// <summary>The property of that name, matched exactly or else case-insensitively.</summary>
        private static PropertyInfo GetProperty(Type type, string name)
        {
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .ToList();
            return properties.FirstOrDefault(p => p.Name == name)
                ?? properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static object GetValue(PropertyInfo property, object source)
        {
            try
            {
                return property.GetValue(source, null);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        /// <summary>Selected/Active/Current + the singular of the collection's name (drop "s" or "es", "ies" -> "y").</summary>
        private static PropertyInfo FindSelectedProperty(Type modelType, string collectionName)
        {
            var singulars = new List<string>();
            if (collectionName.EndsWith("ies", StringComparison.Ordinal))
            {
                singulars.Add(collectionName.Substring(0, collectionName.Length - 3) + "y");
            }

            if (collectionName.EndsWith("es", StringComparison.Ordinal))
            {
                singulars.Add(collectionName.Substring(0, collectionName.Length - 2));
            }

            if (collectionName.EndsWith("s", StringComparison.Ordinal))
            {
                singulars.Add(collectionName.Substring(0, collectionName.Length - 1));
            }

            return new[] { "Selected", "Active", "Current" }
                .SelectMany(prefix => singulars.Select(singular => prefix + singular))
                .Select(name => modelType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance))
                .FirstOrDefault(p => p != null && p.GetIndexParameters().Length == 0);
        }

        private static bool IsPlainType(Type type)
        {
            return type == typeof(string) || type.IsValueType;
        }

        private static bool HasPlainItems(Type collectionType)
        {
            var enumerable = new[] { collectionType }.Concat(collectionType.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable != null && IsPlainType(enumerable.GetGenericArguments()[0]);
        }

        private static DependencyProperty FindDependencyProperty(Type elementType, string name)
        {
            var field = elementType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as DependencyProperty;
        }

        /// <summary>
        /// Invokes the method named like the element on the current target; a "Can" + name property
        /// or method drives the element's IsEnabled.
        /// </summary>
        private sealed class ActionConvention
        {
            private readonly FrameworkElement element;
            private object target;
            private Func<bool> guard;

            public ActionConvention(FrameworkElement element)
            {
                this.element = element;
            }

            public void SetTarget(object newTarget)
            {
                if (target is INotifyPropertyChanged oldNotifier)
                {
                    oldNotifier.PropertyChanged -= OnTargetPropertyChanged;
                }

                target = newTarget;
                guard = FindGuard(newTarget, "Can" + element.Name);
                if (guard == null || BindingOperations.GetBindingBase(element, UIElement.IsEnabledProperty) != null)
                {
                    guard = null;
                    return;
                }

                if (newTarget is INotifyPropertyChanged notifier)
                {
                    notifier.PropertyChanged += OnTargetPropertyChanged;
                }

                element.IsEnabled = guard();
            }

            public void OnEvent(object sender, EventArgs e)
            {
                var current = target;
                var method = current == null ? null : ActionInvoker.FindMethod(current.GetType(), element.Name, 1);
                if (method == null || (guard != null && !guard()))
                {
                    return;
                }

                var parameters = method.GetParameters();
                var args = parameters.Length == 0 ? null : new[] { ActionInvoker.ConvertTo(e, parameters[0].ParameterType) };
                ActionInvoker.Invoke(current, method, args);
            }

            private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Can" + element.Name)
                {
                    element.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (guard != null)
                        {
                            element.IsEnabled = guard();
                        }
                    }));
                }
            }

            private static Func<bool> FindGuard(object target, string name)
            {
                var type = target.GetType();
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.PropertyType == typeof(bool) && property.GetGetMethod() != null)
                {
                    return () => (bool)property.GetValue(target, null);
                }

                var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == typeof(bool))
                {
                    return () => (bool)method.Invoke(target, null);
                }

                return null;
            }
        }
    }

    /// <summary>Shows byte[] images (and string paths or URIs) in an Image.</summary>
    internal sealed class ImageSourceValueConverter : IValueConverter
    {
        public static readonly ImageSourceValueConverter Instance = new ImageSourceValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is byte[] bytes && bytes.Length > 0)
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(bytes);
                    image.EndInit();
                    image.Freeze();
                    return image;
                }

                if (value is ImageSource || value == null || value is byte[] || "".Equals(value))
                {
                    return value as ImageSource;
                }

                return new ImageSourceConverter().ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
