/*
 * Code-behind for the analog channel control; it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    public partial class ChannelAIView : UserControl
    {
        public ChannelAIView()
        {
            this.InitializeComponent();
        }
    }
}
