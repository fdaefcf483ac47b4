// Stands in for Caliburn.Micro's View attached properties (WPF platform part, not served):
// cal:View.Model and cal:View.Context show a model's view, located by Caliburn's naming, in a ContentControl.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Attached properties that put the view of <c>Model</c> (for <c>Context</c>) into the content of the element.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelOrContextChanged));

        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached("Context", typeof(object), typeof(View), new PropertyMetadata(null, OnModelOrContextChanged));

        /// <summary>
        /// Marks a window the window manager made around a view.
        /// </summary>
        internal static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        public static object GetContext(DependencyObject d) => d.GetValue(ContextProperty);

        public static void SetContext(DependencyObject d, object value) => d.SetValue(ContextProperty, value);

        private static void OnModelOrContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object model = GetModel(d);
            object context = GetContext(d);
            UIElement view = null;
            if (model != null)
            {
                view = ViewLocator.LocateForModel(model, context);
                ViewLocator.Bind(model, view, context);
            }
            ((ContentControl)d).Content = view;
        }
    }
}
