/*
 * Code-behind of the PLC application screen; its layout lives in the XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.PlcApplication.PlcApplication
{
    public partial class Content : UserControl
    {
        public Content()
        {
            InitializeComponent();
        }
    }
}
