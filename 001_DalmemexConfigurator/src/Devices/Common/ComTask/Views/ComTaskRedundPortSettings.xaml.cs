/*
 * Code-behind of the shared redundant port settings page; the constructor only loads XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    public partial class ComTaskRedundPortSettings : UserControl
    {
        public ComTaskRedundPortSettings()
        {
            InitializeComponent();
        }
    }
}
