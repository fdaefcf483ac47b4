using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    /// <summary>
    /// Channels of a module or cell, shared by the module and cell screens.
    /// </summary>
    public partial class ChannelList : UserControl
    {
        public ChannelList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A button tagged with a pending value's name applies it: ChangeCmd(name) on its channel.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && button.Tag is string parameter)
            {
                ((dynamic)button.DataContext).ChangeCmd(parameter);
                e.Handled = true;
            }
        }
    }
}
