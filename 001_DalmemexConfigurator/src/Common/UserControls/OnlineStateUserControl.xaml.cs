/*
 * Status indicator control that takes a numeric online status through a dependency property. On
 * each change it shows the matching error-code name as the tooltip of its Desc element. The names
 * come from a static table keyed by status number; a status missing from the table leaves the
 * tooltip as it was. The control also implements INotifyPropertyChanged, with helpers that raise
 * PropertyChanged either by name or from a lambda expression.
 */
namespace Dalmemex.Configurator.Common.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Dalmemex.Common.Reflection;

    public partial class OnlineStateUserControl : UserControl, INotifyPropertyChanged
    {
        public int OnlineStatus
        {
            get
            {
                return (int)GetValue(OnlineStatusProperty);
            }

            set
            {
                SetValue(OnlineStatusProperty, value);
            }
        }

        /// <summary>
        /// The default of 100 is not a key in the description table, and the changed callback does
        /// not run for the default. No tooltip is set until a value is first assigned.
        /// </summary>
        public static readonly DependencyProperty OnlineStatusProperty =
            DependencyProperty.Register("OnlineStatus", typeof(int), typeof(OnlineStateUserControl), new UIPropertyMetadata(100, OnOnlineStatusChanged));

        private static void OnOnlineStatusChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            OnlineStateUserControl onlineStateUserControl = (OnlineStateUserControl)depObj;

            // Example: setting OnlineStatus to 2 sets the tooltip to ISA_ERR_OFFLINE. Setting it
            // to 3 finds no key and leaves the previous tooltip in place.
            if (onlineStateDescription.ContainsKey(Convert.ToInt32(args.NewValue)))
            {
                // SetCurrentValue changes the tooltip without replacing any binding or local value
                // on the ToolTip property of Desc.
                onlineStateUserControl.Desc.SetCurrentValue(ToolTipProperty, onlineStateDescription[Convert.ToInt32(args.NewValue)]);
            }
        }

        private static Dictionary<int, string> onlineStateDescription = new Dictionary<int, string>()
        {
            { 0, "ISA_ERR_OK" },
            { 1, "ISA_ERR_NOTRDY" },
            { 2, "ISA_ERR_OFFLINE" },
            { 6, "ISA_ERR_IFACE_FAIL" },
            { 9, "ISA_ERR_CONFIG" },
            { 10, "ISA_ERR_OUT_OF_MEM" }
        };

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public static string GetPropertyNameFromExpression<T>(Expression<Func<T>> property)
        {
            return ReflectionHelper.GetPropertyNameFromExpression<T>(property);
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> prop)
        {
            this.RaisePropertyChanged(GetPropertyNameFromExpression(prop));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // test and the call cannot cause a null reference.
            var propertyChanged = this.PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged(this, args);
            }
        }

        /// <summary>
        /// When the new value equals the current one under the type's default equality, this
        /// returns false and raises nothing. Otherwise it stores the value, raises PropertyChanged
        /// with the given name and returns true.
        /// </summary>
        protected bool Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        [Conditional("DEBUG"),DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            if (this.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) == null)
            {
                throw new Exception(string.Format("Error in VerifyPropertyName debug method. Invalid property name: {0}.{1}", this.ToString(), propertyName));
            }
        }

        public OnlineStateUserControl()
        {
            this.InitializeComponent();
            this.LayoutRoot.DataContext = this;
        }
    }
}
