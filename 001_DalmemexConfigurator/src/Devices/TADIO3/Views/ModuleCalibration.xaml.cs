/*
 * Calibration page that the TADIO3AI16 and TADIO3RC Config.Calibration views subclass.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.TADIO3.Views
{
    public partial class ModuleCalibration : UserControl
    {
        public ModuleCalibration()
        {
            InitializeComponent();
        }
    }
}
