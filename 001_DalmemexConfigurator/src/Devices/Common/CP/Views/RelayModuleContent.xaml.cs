/*
 * Code-behind of the shared relay module content page; it only loads XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.CP.Views
{
    public partial class RelayModuleContent : UserControl
    {
        public RelayModuleContent()
        {
            InitializeComponent();
        }
    }
}
