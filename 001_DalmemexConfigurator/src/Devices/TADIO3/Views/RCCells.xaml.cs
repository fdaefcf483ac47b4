using System.Windows;
using System.Windows.Controls;
using Dalmemex.Configurator.Devices.CellularDevice.Cell;

namespace Dalmemex.Configurator.Devices.TADIO3.Views
{
    public partial class RCCells : UserControl
    {
        public RCCells()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Online the module is told the new type of the chosen cell; in a project the cell is replaced.
        /// </summary>
        private void ChangeCellType_Click(object sender, RoutedEventArgs e)
        {
            TADIO3RCViewModel rc = (TADIO3RCViewModel)DataContext;
            if (rc.ModeView == "Config")
            {
                rc.ChangeCellType();
            }
            else if (rc.SelectedItem is CellBaseViewModel cell)
            {
                rc.ChangeCellType(cell, rc.NewCellType);
            }
        }
    }
}
