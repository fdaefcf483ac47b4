/*
 * Code-behind of the CPU2 PlcProgMgmt page; only its XAML is loaded.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.Config
{
    public partial class PlcProgMgmt : UserControl
    {
        public PlcProgMgmt()
        {
            InitializeComponent();
        }
    }
}
