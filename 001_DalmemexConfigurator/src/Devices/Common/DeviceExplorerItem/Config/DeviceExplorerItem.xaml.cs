/*
 * Code-behind for the DeviceExplorerItem user control; its constructor only loads the control's
 * XAML layout.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.DeviceExplorerItem.Config
{
    /// <summary>
    /// Interaction logic for DeviceExplorerItem.xaml
    /// </summary>
    public partial class DeviceExplorerItem : UserControl
    {
        public DeviceExplorerItem()
        {
            InitializeComponent();
        }
    }
}
