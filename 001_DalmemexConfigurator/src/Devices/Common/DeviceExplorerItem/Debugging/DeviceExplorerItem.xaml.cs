/*
 * WPF user control whose constructor only builds its content from the paired XAML markup.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.DeviceExplorerItem.Debugging
{
    public partial class DeviceExplorerItem : UserControl
    {
        public DeviceExplorerItem()
        {
            InitializeComponent();
        }
    }
}
