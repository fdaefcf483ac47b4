/*
 * Templated control that shows a title, an editable parameter string and a run button. The button
 * is enabled only while the parameter differs from its value when the template was applied. Only
 * PART_RunButton of the three declared parts is looked up in code. Each change to Parameter goes
 * through a static callback to the virtual OnParameterChanged, which recomputes the button state
 * outside the designer.
 */
namespace Dalmemex.Configurator.Common.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows.Input;

    [TemplatePart(Name = "PART_Title", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Parameter", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_RunButton", Type = typeof(Button))]
    public class TBParameterControl : Control
    {
        /// <summary>
        /// Snapshot of Parameter taken in OnApplyTemplate. UpdateStates compares against it, and
        /// nothing else in this class refreshes it.
        /// </summary>
        private string oldParameter = string.Empty;
        private Button runButton;

        public TBParameterControl()
        {
            // Makes WPF look up the default style keyed by this type, which supplies the template
            // with the named parts.
            DefaultStyleKey = typeof(TBParameterControl);
            this.IsTabStop = true;
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TBParameterControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(string), typeof(TBParameterControl), new PropertyMetadata(OnParameterChanged));

        public static DependencyProperty RunCommandProperty =
            DependencyProperty.Register("RunCommand", typeof(ICommand), typeof(TBParameterControl));

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Parameter
        {
            get
            {
                return (string)GetValue(ParameterProperty);
            }

            set
            {
                SetValue(ParameterProperty, value);
            }
        }

        public ICommand RunCommand
        {
            get
            {
                return (ICommand)GetValue(RunCommandProperty);
            }

            set
            {
                SetValue(RunCommandProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as cast leaves runButton null if the template has no Button of that name.
            // UpdateStates then does nothing, both before and after the template is applied.
            this.runButton = this.GetTemplateChild("PART_RunButton") as Button;
            this.oldParameter = this.Parameter;
            this.UpdateStates();
        }

        public void Clear()
        {
            this.Parameter = null;
        }

        private static void OnParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TBParameterControl control = (TBParameterControl)d;

            control.OnParameterChanged(control.Parameter);
        }

        protected virtual void OnParameterChanged(string newParameter)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.UpdateStates();
            }
        }

        private void UpdateStates()
        {
            if (this.runButton != null)
            {
                // Example: with the template applied while Parameter is "5", the button is
                // disabled. Typing "6" enables it and going back to "5" disables it again. Clear
                // sets null, which enables it unless the snapshot was also null.
                if (this.Parameter == this.oldParameter)
                {
                    this.runButton.IsEnabled = false;
                }
                else
                {
                    this.runButton.IsEnabled = true;
                }
            }
        }
    }
}
