// Stands in for Caliburn.Micro's WPF platform provider (WPF platform part, not served): runs work on the
// WPF dispatcher, tells a view when it is loaded, and closes a model's window for Screen.TryCloseAsync.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher;

        public XamlPlatformProvider()
        {
            dispatcher = Application.Current.Dispatcher;
        }

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) => dispatcher.BeginInvoke(action);

        public void OnUIThread(Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            if (dispatcher.CheckAccess())
                return action();
            return dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public object GetFirstNonGeneratedView(object view)
        {
            if (view is ContentControl contentControl && (bool)contentControl.GetValue(View.IsGeneratedProperty))
                return contentControl.Content;
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;
            EventHandler updated = null;
            updated = (sender, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the open window among the model's views, with the dialog result when one is given
        /// (Screen.TryCloseAsync comes here when the model has no conductor).
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                OnUIThread(() =>
                {
                    // Only a visible Window among the views is closed in this stub, while
                    // Caliburn.Micro's provider closes any view through its public Close method or
                    // sets its IsOpen property to false, as on a Popup.
                    Window window = views.OfType<Window>().FirstOrDefault(x => x.IsVisible);
                    if (window == null)
                        return;
                    if (dialogResult != null)
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                });
                return Task.CompletedTask;
            };
        }
    }
}
