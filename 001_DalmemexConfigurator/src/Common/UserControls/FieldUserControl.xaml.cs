/*
 * Labelled field control that exposes its label text, value, widths, read-only flag, button title
 * and button width as dependency properties, so a parent view can set or bind them. Each CLR
 * property only forwards to GetValue or SetValue on its registered property. Bindings, styles and
 * the wrapper therefore all read and write the same stored value. The constructor makes the
 * control the data context of its root element, so the elements inside can bind to these
 * properties by name.
 */
namespace Dalmemex.Configurator.Common.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class FieldUserControl : UserControl
    {
        public string Label
        {
            get
            {
                // The cast to string holds because LabelProperty is registered with type string.
                // Its metadata default is an empty string, so an unset label reads as empty rather
                // than null.
                return (string)GetValue(LabelProperty);
            }

            set
            {
                SetValue(LabelProperty, value);
            }
        }

        public double LabelWidth
        {
            get
            {
                return (double)GetValue(LabelWidthProperty);
            }

            set
            {
                SetValue(LabelWidthProperty, value);
            }
        }

        public object Value
        {
            get
            {
                // Typed as object, so no conversion happens here and the stored object comes back
                // exactly as it was set.
                return GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double ValueWidth
        {
            get
            {
                return (double)GetValue(ValueWidthProperty);
            }

            set
            {
                SetValue(ValueWidthProperty, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }

            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public string ButtonTitle
        {
            get
            {
                return (string)GetValue(ButtonTitleProperty);
            }

            set
            {
                SetValue(ButtonTitleProperty, value);
            }
        }

        public double ButtonWidth
        {
            get
            {
                return (double)GetValue(ButtonWidthProperty);
            }

            set
            {
                SetValue(ButtonWidthProperty, value);
            }
        }

        /// <summary>
        /// The name passed to Register must match the wrapper property's name, because XAML and
        /// bindings find the property by that name and never go through the wrapper.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(FieldUserControl), new PropertyMetadata(""));

        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(FieldUserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(FieldUserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueWidthProperty =
            DependencyProperty.Register("ValueWidth", typeof(double), typeof(FieldUserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(FieldUserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonTitleProperty =
            DependencyProperty.Register("ButtonTitle", typeof(string), typeof(FieldUserControl), new PropertyMetadata(""));

        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(double), typeof(FieldUserControl), new PropertyMetadata(null));

        public FieldUserControl()
        {
            InitializeComponent();
            // Only LayoutRoot gets this control as its DataContext, not the control itself. A
            // DataContext inherited from the parent view still applies to bindings set on the
            // control, such as Value, while elements inside LayoutRoot bind to the control's own
            // properties.
            this.LayoutRoot.DataContext = this;
        }
    }
}
