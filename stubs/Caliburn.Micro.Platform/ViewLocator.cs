// Stands in for Caliburn.Micro's ViewLocator and ViewModelBinder (WPF platform part, not served):
// finds a model's view by Caliburn's naming, creates it and binds it to the model.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    internal static class ViewLocator
    {
        /// <summary>
        /// Name of the view type for a model type: "Ns.XxxViewModel" gives "Ns.XxxView", with a context
        /// "Ns.Xxx.&lt;context&gt;"; ".ViewModels." becomes ".Views." first, the name as is second.
        /// The type is looked up in the model's assembly.
        /// </summary>
        public static Type LocateTypeForModelType(Type modelType, object context)
        {
            string name = modelType.FullName;
            if (name.EndsWith("Model"))
                name = name.Substring(0, name.Length - "Model".Length);
            if (context != null)
            {
                if (name.EndsWith("View"))
                    name = name.Substring(0, name.Length - "View".Length);
                name = name + "." + context;
            }
            Type viewType = modelType.Assembly.GetType(name.Replace(".ViewModels.", ".Views.")) ?? modelType.Assembly.GetType(name);
            return viewType != null && typeof(UIElement).IsAssignableFrom(viewType) ? viewType : null;
        }

        /// <summary>
        /// Creates the view of a model for a context; a text telling so when no view is found.
        /// </summary>
        public static UIElement LocateForModel(object model, object context)
        {
            Type viewType = LocateTypeForModelType(model.GetType(), context);
            if (viewType == null)
                return new TextBlock { Text = string.Format("Cannot find view for {0}.", model.GetType()) };
            return (UIElement)Activator.CreateInstance(viewType, true);
        }

        /// <summary>
        /// Makes the model the view's DataContext and attaches the view to the model.
        /// </summary>
        public static void Bind(object model, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
                element.DataContext = model;
            if (model is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }
    }
}
