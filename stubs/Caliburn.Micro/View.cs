// Stand-in for Caliburn.Micro (not served here): the View.Model attached property (WPF) and the
// XML namespace http://www.caliburnproject.org (prefix cal) that views use.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]

namespace Caliburn.Micro
{
    /// <summary>
    /// View.Model shows a model in a ContentControl, ContentPresenter or Border through its located
    /// view (bound by <see cref="ViewModelBinder"/>).
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!ReferenceEquals(e.OldValue, e.NewValue))
            {
                Show(d, e.NewValue);
            }
        }

        private static void Show(DependencyObject host, object model)
        {
            if (Execute.InDesignMode)
            {
                return;
            }

            if (model == null || model is UIElement || model is string || model.GetType().IsValueType)
            {
                SetContent(host, model);
                return;
            }

            if (!(model is IViewAware) && ViewLocator.LocateTypeForModelType(model.GetType(), host, null) == null)
            {
                // A plain object without a view is shown as content (data templates apply).
                SetContent(host, model);
                return;
            }

            var view = ViewLocator.LocateForModel(model, host, null);
            ViewModelBinder.Bind(model, view, null);
            SetContent(host, view);
        }

        private static void SetContent(DependencyObject host, object content)
        {
            switch (host)
            {
                case ContentControl contentControl:
                    contentControl.Content = content;
                    break;
                case ContentPresenter presenter:
                    presenter.Content = content;
                    break;
                case Decorator decorator:
                    decorator.Child = content as UIElement ?? (content == null ? null : new ContentPresenter { Content = content });
                    break;
                default:
                    Trace.TraceWarning("View.Model: {0} cannot hold content.", host.GetType());
                    break;
            }
        }
    }
}
