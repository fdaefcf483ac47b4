/*
 * Constructs the ChannelAI3 calibration wizard control, whose layout comes from its XAML markup.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using Dalmemex.Common.Wpf;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel.ChannelAI3
{
    /// <summary>
    /// Interaction logic for CalibrationWizard.xaml
    /// </summary>
    public partial class CalibrationWizard : UserControl
    {
        public CalibrationWizard()
        {
            // Builds the XAML content; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
