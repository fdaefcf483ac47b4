/*
 * Code-behind of the shared plain port settings page; the constructor only loads XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    public partial class ComTaskPortSettings : UserControl
    {
        public ComTaskPortSettings()
        {
            InitializeComponent();
        }
    }
}
