using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    public partial class CellView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. The bound view model supplies all behaviour.
        /// </summary>
        public CellView()
        {
            InitializeComponent();
        }
    }
}
