// Stands in for Caliburn.Micro's WindowManager (WPF platform part, not served): shows a model's view,
// found by Caliburn's naming, in a window, applies the caller's settings to it and activates the model
// while the window is open.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public void ShowWindow(object rootModel)
        {
            CreateWindow(rootModel, false, null, null).Show();
        }

        /// <summary>
        /// Makes the window of a model: its view (in a new window when the view is not one), bound to the
        /// model, owned by the active window for a dialog, with the settings set on it by name.
        /// </summary>
        private static Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            UIElement view = ViewLocator.LocateForModel(rootModel, context);
            Window window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                window.SetValue(View.IsGeneratedProperty, true);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            if (isDialog)
            {
                Window owner = InferOwnerOf(window);
                if (owner != null)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            ViewLocator.Bind(rootModel, window, context);
            if (string.IsNullOrEmpty(window.Title) && rootModel is IHaveDisplayName
                && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, "DisplayName");
            ApplySettings(window, settings);
            new WindowConductor(rootModel, window);
            return window;
        }

        private static Window InferOwnerOf(Window window)
        {
            Application application = Application.Current;
            Window active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                ?? (application.MainWindow != null && application.MainWindow.IsVisible ? application.MainWindow : null);
            return active == window ? null : active;
        }

        private static void ApplySettings(object target, IDictionary<string, object> settings)
        {
            if (settings == null)
                return;
            foreach (KeyValuePair<string, object> pair in settings)
            {
                PropertyInfo property = target.GetType().GetProperty(pair.Key);
                if (property == null)
                    continue;
                object value = pair.Value;
                // ExpandoObject settings carry plain numbers, e.g. an int for the double Width.
                if (value is IConvertible && !property.PropertyType.IsInstanceOfType(value) && !property.PropertyType.IsEnum)
                    value = Convert.ChangeType(value, property.PropertyType);
                property.SetValue(target, value, null);
            }
        }

        /// <summary>
        /// Activates the model for the life of its window, asks a guarded model before the window closes,
        /// and deactivates (closes) the model when the window has closed.
        /// </summary>
        private sealed class WindowConductor
        {
            private readonly object model;
            private readonly Window window;
            private bool actuallyClosing;

            public WindowConductor(object model, Window window)
            {
                this.model = model;
                this.window = window;
                ScreenExtensions.TryActivateAsync(model);
                window.Closed += Closed;
                if (model is IGuardClose)
                    window.Closing += Closing;
            }

            private async void Closing(object sender, CancelEventArgs e)
            {
                if (e.Cancel)
                    return;
                if (actuallyClosing)
                {
                    actuallyClosing = false;
                    return;
                }
                bool? dialogResult = window.DialogResult;
                var canClose = ((IGuardClose)model).CanCloseAsync(CancellationToken.None);
                if (canClose.IsCompleted)
                {
                    e.Cancel = !canClose.Result;
                    return;
                }
                e.Cancel = true;
                if (!await canClose)
                    return;
                actuallyClosing = true;
                if (dialogResult == null)
                    window.Close();
                else
                    window.DialogResult = dialogResult;
            }

            private void Closed(object sender, EventArgs e)
            {
                window.Closed -= Closed;
                window.Closing -= Closing;
                ScreenExtensions.TryDeactivateAsync(model, true);
            }
        }
    }
}
