/*
 * Code-behind of a user control that only builds its XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.TADIO3V2.Views
{
    public partial class ModuleDiagnostics : UserControl
    {
        public ModuleDiagnostics()
        {
            InitializeComponent();
        }
    }
}
