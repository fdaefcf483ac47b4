/*
 * WPF user control with no logic of its own beyond building its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel.ChannelAO
{
    /// <summary>
    /// Логика взаимодействия для CalibrationWizard.xaml
    /// </summary>
    public partial class CalibrationWizard : UserControl
    {
        public CalibrationWizard()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
