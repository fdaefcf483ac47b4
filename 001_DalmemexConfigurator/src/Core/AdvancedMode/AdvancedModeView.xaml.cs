/*
 * Code-behind of the advanced-mode view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Core.AdvancedMode
{
    public partial class AdvancedModeView : UserControl
    {
        public AdvancedModeView()
        {
            InitializeComponent();
        }
    }
}
