/*
 * Code-behind for the clone dialog. A button click and a double click both close the dialog with a
 * positive result by setting DialogResult on the active window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.GW2.GW2
{
    public partial class CloneDeviceView : UserControl
    {
        public CloneDeviceView()
        {
            InitializeComponent();
        }

        private void SetDialogResultOK()
        {
            // When no window is active, window is null and the dialog stays open.
            var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (window != null)
            {
                window.DialogResult = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SetDialogResultOK();
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetDialogResultOK();
        }
    }
}
