using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Common.UserControls;
using Dalmemex.Configurator.Devices.GW2.Register;

namespace Dalmemex.Configurator.Devices.GW2.ModbusDevice
{
    /// <summary>
    /// Логика взаимодействия для Content.xaml
    /// </summary>
    public partial class Content : UserControl
    {
        public Content()
        {
            InitializeComponent();
        }

        private void EditableTextBlock_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking switches the text block into edit mode only if it allows editing.
            EditableTextBlock textBlock = sender as EditableTextBlock;
            if (textBlock.IsEditable)
            {
                // SetCurrentValue is used so a binding on IsInEditMode is not replaced.
                textBlock.SetCurrentValue(EditableTextBlock.IsInEditModeProperty, true);
            }
        }

        /// <summary>
        /// The button's Tag is the command name the model turns into a command code.
        /// </summary>
        private void ExecCmd_Click(object sender, RoutedEventArgs e)
        {
            ((ModbusDeviceViewModel)DataContext).ExecCmd((string)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// The button's Tag is the grid whose selected register is removed.
        /// </summary>
        private void RemoveRegister_Click(object sender, RoutedEventArgs e)
        {
            if (((DataGrid)((FrameworkElement)sender).Tag).SelectedItem is RegisterGW2ViewModel register)
            {
                ((ModbusDeviceViewModel)DataContext).RemoveRegisterCmd(register);
            }
        }
    }
}
