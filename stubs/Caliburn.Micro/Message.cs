// Stand-in for Caliburn.Micro (not served here): Message.Attach (WPF), e.g.
// cal:Message.Attach="[Event MouseDoubleClick] = [Action Open($dataContext)]; [Event Loaded] = [Action Load]"
// or a plain "Save" (the element's default event), plus the action invocation shared with the conventions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "Triggers", typeof(List<ActionTrigger>), typeof(Message), new PropertyMetadata(null));

        private static readonly Regex LongForm = new Regex(
            @"^\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>.+)\]$", RegexOptions.Singleline);

        private static readonly Regex ActionForm = new Regex(@"^(?<method>\w+)\s*(\((?<args>.*)\))?$", RegexOptions.Singleline);

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((List<ActionTrigger>)d.GetValue(TriggersProperty))?.ForEach(t => t.Detach());

            var triggers = new List<ActionTrigger>();
            foreach (var part in ActionInvoker.Split((string)e.NewValue ?? string.Empty, ';'))
            {
                var match = LongForm.Match(part);
                var eventInfo = match.Success ? d.GetType().GetEvent(match.Groups["event"].Value) : ActionInvoker.GetDefaultEvent(d);
                var action = ActionForm.Match(match.Success ? match.Groups["action"].Value.Trim() : part);
                if (eventInfo == null || !action.Success)
                {
                    Trace.TraceWarning("Message.Attach: cannot attach \"{0}\" to {1}.", part, d.GetType());
                    continue;
                }

                var args = ActionInvoker.Split(action.Groups["args"].Value, ',').ToArray();
                triggers.Add(new ActionTrigger(d, eventInfo, action.Groups["method"].Value, args));
            }

            d.SetValue(TriggersProperty, triggers);
        }

        /// <summary>One "[Event] = [Action]" pair: on the event, calls the method on the nearest DataContext having it.</summary>
        private sealed class ActionTrigger
        {
            private readonly DependencyObject source;
            private readonly EventInfo eventInfo;
            private readonly string methodName;
            private readonly string[] parameters;
            private readonly Delegate handler;

            public ActionTrigger(DependencyObject source, EventInfo eventInfo, string methodName, string[] parameters)
            {
                this.source = source;
                this.eventInfo = eventInfo;
                this.methodName = methodName;
                this.parameters = parameters;
                handler = ActionInvoker.AddHandler(source, eventInfo, OnEvent);
            }

            public void Detach() => eventInfo.RemoveEventHandler(source, handler);

            private void OnEvent(object sender, EventArgs e)
            {
                for (var node = source; node != null; node = GetParent(node))
                {
                    var dataContext = GetDataContext(node);
                    // The search climbs the logical tree, or the visual tree where there is no
                    // logical parent, and calls the first ancestor DataContext that has a public
                    // method with this name and exact parameter count. Caliburn.Micro instead
                    // looks for the handler set through Action.Target before falling back to the
                    // element's own DataContext. It also checks a Can-prefixed guard to enable or
                    // disable the element, which this stub never does.
                    var method = dataContext == null ? null : ActionInvoker.FindMethod(dataContext.GetType(), methodName, parameters.Length, true);
                    if (method != null)
                    {
                        var args = method.GetParameters()
                            .Select((p, i) => ActionInvoker.ConvertTo(Evaluate(parameters[i], e), p.ParameterType))
                            .ToArray();
                        ActionInvoker.Invoke(dataContext, method, args);
                        return;
                    }
                }

                // When no method is found, this stub only traces a warning, whereas Caliburn.Micro
                // logs the failure and by default throws an exception saying no target was found.
                Trace.TraceWarning("Message.Attach: no DataContext has a method {0}.", methodName);
            }

            /// <summary>$eventArgs, $dataContext, $source, $this, a quoted literal; anything else (a number) as text.</summary>
            private object Evaluate(string parameter, EventArgs e)
            {
                switch (parameter.ToLowerInvariant())
                {
                    case "$eventargs":
                        return e;
                    case "$datacontext":
                        return GetDataContext(source);
                    case "$source":
                    case "$this":
                        return source;
                }

                bool quoted = parameter.Length >= 2 && (parameter[0] == '\'' || parameter[0] == '"') && parameter[parameter.Length - 1] == parameter[0];
                return quoted ? parameter.Substring(1, parameter.Length - 2) : parameter;
            }

            private static object GetDataContext(DependencyObject node)
            {
                return (node as FrameworkElement)?.DataContext ?? (node as FrameworkContentElement)?.DataContext;
            }

            private static DependencyObject GetParent(DependencyObject node)
            {
                return LogicalTreeHelper.GetParent(node) ?? (node is Visual ? VisualTreeHelper.GetParent(node) : null);
            }
        }
    }

    /// <summary>Finding, wiring and invoking view-model actions.</summary>
    internal static class ActionInvoker
    {
        /// <summary>Click for buttons and menu items; the usual change event for other known elements; else null.</summary>
        public static EventInfo GetDefaultEvent(DependencyObject element)
        {
            // Only buttons, menu items, selectors and text boxes have a default event here, so a
            // short-form message on any other element is skipped with a warning. Caliburn.Micro's
            // element conventions fall back to the base type's trigger, which is Loaded for a
            // plain FrameworkElement.
            var name = element is ButtonBase || element is MenuItem ? "Click"
                : element is Selector ? "SelectionChanged"
                : element is TextBoxBase ? "TextChanged"
                : null;
            return name == null ? null : element.GetType().GetEvent(name);
        }

        /// <summary>Subscribes an (object, EventArgs) handler to an event of any EventHandler-like delegate type.</summary>
        public static Delegate AddHandler(object source, EventInfo eventInfo, Action<object, EventArgs> action)
        {
            var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, new EventRelay(action), EventRelay.Method);
            eventInfo.AddEventHandler(source, handler);
            return handler;
        }

        /// <summary>A public instance method with that name taking at most (exact: exactly) that many parameters.</summary>
        public static MethodInfo FindMethod(Type type, string name, int parameterCount, bool exact = false)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsSpecialName && !m.ContainsGenericParameters)
                .Where(m => exact ? m.GetParameters().Length == parameterCount : m.GetParameters().Length <= parameterCount)
                .OrderBy(m => m.GetParameters().Length)
                .FirstOrDefault();
        }

        /// <summary>Invokes the method; a returned Task is awaited and its error traced.</summary>
        public static void Invoke(object target, MethodInfo method, object[] args)
        {
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            // Only a returned Task is observed here; Caliburn.Micro also runs a returned IResult
            // or IEnumerable<IResult> as a coroutine, which this stub ignores.
            if (result is Task task)
            {
                Observe(task, method.Name);
            }
        }

        private static async void Observe(Task task, string name)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Action {0} failed: {1}", name, ex);
            }
        }

        /// <summary>The value as the parameter type (enums and IConvertible values are converted), else the type's default.</summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target.IsEnum)
                {
                    return Enum.Parse(target, value.ToString(), true);
                }

                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                Trace.TraceWarning("Cannot convert {0} to {1}.", value, type);
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>Splits on the separator outside quotes and brackets; parts are trimmed, empty ones dropped.</summary>
        public static IEnumerable<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            foreach (var c in text)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '(' || c == '[')
                {
                    depth++;
                }
                else if (c == ')' || c == ']')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            parts.Add(current.ToString());
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0);
        }

        private sealed class EventRelay
        {
            public static readonly MethodInfo Method = typeof(EventRelay).GetMethod(nameof(Handle));
            private readonly Action<object, EventArgs> action;

            public EventRelay(Action<object, EventArgs> action)
            {
                this.action = action;
            }

            public void Handle(object sender, EventArgs e) => action(sender, e);
        }
    }
}
