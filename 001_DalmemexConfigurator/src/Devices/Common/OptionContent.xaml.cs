using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Shared by the screens ("Content" views) of the devices and communication tasks that have an
    /// option list; each model type gets its "Content" view as a subclass named after it.
    /// </summary>
    public partial class OptionContent : UserControl
    {
        public OptionContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A TreeView's selected item can't be bound, so the model is told of the chosen option here.
        /// </summary>
        private void Options_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((dynamic)DataContext).SetSelectedOption(e.NewValue);
        }
    }
}
