using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Table of the DataPointCPU2 list given as DataContext, shared by the controller and module screens.
    /// </summary>
    public partial class DataPointTable : UserControl
    {
        public DataPointTable()
        {
            InitializeComponent();
        }
    }
}
