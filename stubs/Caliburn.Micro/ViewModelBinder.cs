// Stand-in for Caliburn.Micro 3's view location, convention binding and actions, written from what
// ElriNor's views and view models rely on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>
        /// The view of a model is the type whose full name has ViewModel turned into View, so
        /// ViewModels.ShellViewModel gives Views.ShellView.
        /// </summary>
        public static UIElement LocateForModel(object model)
        {
            var name = model.GetType().FullName.Replace("ViewModel", "View");
            var type = model.GetType().Assembly.GetType(name);
            return type == null
                ? new TextBlock { Text = "Cannot find view for " + model.GetType() }
                : (UIElement)Activator.CreateInstance(type);
        }
    }

    public static class ViewModelBinder
    {
        /// <summary>
        /// Makes the model the view's DataContext, gives the model its view, and binds each named
        /// element to the model's member of that name: a method is called on the element's Click, a
        /// property binds to the element's convention property.
        /// </summary>
        public static void Bind(object model, UIElement view)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = model;
            }
            (model as IViewAware)?.AttachView(view);

            foreach (var named in NamedElements(view))
            {
                var method = model.GetType().GetMethod(named.Name, Type.EmptyTypes);
                if (method != null && named is ButtonBase button)
                {
                    button.Click += (sender, e) => method.Invoke(button.DataContext, null);
                    continue;
                }
                var property = model.GetType().GetProperty(named.Name);
                var bindable = ConventionManager.GetElementConvention(named.GetType())?.GetBindableProperty(named);
                if (property == null || bindable == null || BindingOperations.IsDataBound(named, bindable))
                {
                    continue;
                }
                var binding = new Binding(named.Name) { Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay };
                if (bindable == ContentControl.ContentProperty && named.GetType() == typeof(ContentControl))
                {
                    binding.Converter = new ViewForModelConverter();
                }
                named.SetBinding(bindable, binding);
            }
        }

        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                {
                    yield return element;
                }
                foreach (var nested in NamedElements(child))
                {
                    yield return nested;
                }
            }
        }

        /// <summary>
        /// Shows a model, such as a conductor's active item, through its view.
        /// </summary>
        private sealed class ViewForModelConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    return null;
                }
                if ((value as IViewAware)?.GetView() is UIElement existing)
                {
                    return existing;
                }
                var view = ViewLocator.LocateForModel(value);
                Bind(value, view);
                return view;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    public class ElementConvention
    {
        public Func<DependencyObject, DependencyProperty> GetBindableProperty { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, DependencyProperty> Properties = new Dictionary<Type, DependencyProperty>
        {
            { typeof(TextBox), TextBox.TextProperty },
            { typeof(ToggleButton), ToggleButton.IsCheckedProperty },
            { typeof(TextBlock), TextBlock.TextProperty },
            { typeof(ContentControl), ContentControl.ContentProperty },
            { typeof(Image), Image.SourceProperty }
        };

        /// <summary>
        /// The convention of the element type or of its nearest base type that has one; null for
        /// none. Buttons bind no property.
        /// </summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (type == typeof(ButtonBase))
                {
                    return null;
                }
                if (Properties.TryGetValue(type, out var property))
                {
                    return new ElementConvention { GetBindableProperty = element => property };
                }
            }
            return null;
        }
    }

    public class ActionExecutionContext
    {
        public EventArgs EventArgs { get; set; }
    }

    /// <summary>
    /// Message.Attach="[Event E] = [Action M(args)]" calls the model's method M when the element
    /// raises E; "M(args)" alone uses Click. Arguments are $eventArgs, $executionContext, the name of
    /// an element in the view, or a literal text.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex Trigger = new Regex(
            @"^\s*(?:\[Event\s+(?<event>\w+)\]\s*=\s*\[Action\s+)?(?<method>\w+)\s*(?:\((?<args>[^)]*)\))?\s*\]?\s*$");

        public static string GetAttach(DependencyObject element)
        {
            return (string)element.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject element, string value)
        {
            element.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            foreach (var text in ((string)e.NewValue ?? "").Split(';').Where(t => t.Trim().Length > 0))
            {
                var match = Trigger.Match(text);
                if (!match.Success)
                {
                    throw new FormatException("Cannot read the message " + text);
                }
                var eventName = match.Groups["event"].Success ? match.Groups["event"].Value : "Click";
                var eventInfo = element.GetType().GetEvent(eventName);
                var action = new ActionMessage(element, match.Groups["method"].Value,
                    match.Groups["args"].Value.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray());
                // The MethodInfo overload binds Invoke(object, EventArgs) to any handler type whose event
                // arguments derive from EventArgs, as KeyEventHandler and RoutedEventHandler do.
                eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, action,
                    typeof(ActionMessage).GetMethod(nameof(ActionMessage.Invoke))));
            }
        }

        private sealed class ActionMessage
        {
            private readonly FrameworkElement source;
            private readonly string methodName;
            private readonly string[] parameters;

            public ActionMessage(FrameworkElement source, string methodName, string[] parameters)
            {
                this.source = source;
                this.methodName = methodName;
                this.parameters = parameters;
            }

            public void Invoke(object sender, EventArgs e)
            {
                var target = source.DataContext;
                var method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
                if (method == null)
                {
                    return;
                }
                var context = new ActionExecutionContext { EventArgs = e };
                var arguments = parameters.Select(p =>
                    p == "$eventArgs" ? e :
                    p == "$executionContext" ? context :
                    source.FindName(p) ?? (object)p).ToArray();
                try
                {
                    method.Invoke(target, arguments);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}
