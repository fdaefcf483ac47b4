using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Common.UserControls
{
    /// <summary>
    /// Read-only text that becomes editable while IsInEditMode is set; leaving the control ends the
    /// edit. IsEditable tells whether it may enter edit mode at all.
    /// </summary>
    public class EditableTextBlock : TextBox
    {
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, OnIsInEditModeChanged));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public EditableTextBlock()
        {
            IsReadOnly = true;
        }

        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditableTextBlock)d).IsReadOnly = !(bool)e.NewValue;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            SetCurrentValue(IsInEditModeProperty, false);
        }
    }
}
