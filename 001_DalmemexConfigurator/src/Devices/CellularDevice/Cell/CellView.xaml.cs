using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    public partial class CellView : UserControl
    {
        /// <summary>
        /// Code-behind loads the XAML. The bound view model supplies all behaviour; the buttons
        /// below only hand it the name of the parameter to apply.
        /// </summary>
        public CellView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button's Tag names the pending cell parameter that ChangeCmd applies.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = (FrameworkElement)sender;
            ((dynamic)button.DataContext).ChangeCmd((string)button.Tag);
        }
    }
}
