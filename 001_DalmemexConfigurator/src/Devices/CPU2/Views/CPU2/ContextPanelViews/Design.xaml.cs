/*
 * Code-behind of the Design context panel view; it only loads XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.ContextPanelViews
{
    public partial class Design : UserControl
    {
        public Design()
        {
            InitializeComponent();
        }
    }
}
