// Stands in for Caliburn.Micro's Message.Attach (WPF platform part, not served), for a plain method name:
// cal:Message.Attach="BrowsePath" calls the DataContext's public parameterless method BrowsePath
// when the button or menu item is clicked.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler reads the method name when the event comes, so it is hooked once.
            if (e.OldValue != null || !(d is FrameworkElement element))
                return;
            RoutedEvent routedEvent = element is MenuItem ? MenuItem.ClickEvent : ButtonBase.ClickEvent;
            element.AddHandler(routedEvent, new RoutedEventHandler(Invoke));
        }

        private static void Invoke(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            string methodName = GetAttach(element);
            object target = element.DataContext;
            MethodInfo method = target?.GetType().GetMethod(methodName, Type.EmptyTypes);
            if (method == null)
                throw new InvalidOperationException(string.Format("No target found for method {0}.", methodName));
            method.Invoke(target, null);
        }
    }
}
