using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Common;
using Dalmemex.Configurator.Common.UserControls;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.GW2.GW2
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

        /// <summary>
        /// Double-clicking an editable text block enters edit mode; read-only blocks are ignored.
        /// </summary>
        private void EditableTextBlock_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditableTextBlock textBlock = sender as EditableTextBlock;
            if (textBlock.IsEditable)
            {
                // SetCurrentValue sets the value while leaving any existing binding on
                // IsInEditModeProperty in place.
                textBlock.SetCurrentValue(EditableTextBlock.IsInEditModeProperty, true);
            }
        }

        /// <summary>
        /// The gateway makes every new slave a Modbus device, whatever type it is given.
        /// </summary>
        private void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            ((GW2ViewModel)DataContext).AddNewDeviceCmd(DeviceType.None);
        }

        private void CloneDevice_Click(object sender, RoutedEventArgs e)
        {
            GW2ViewModel gw2 = (GW2ViewModel)DataContext;
            if (gw2.SelectedDevice != null)
            {
                gw2.CloneDeviceCmd(gw2.SelectedDevice);
            }
        }

        /// <summary>
        /// The button's Tag holds the type of the group to add.
        /// </summary>
        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            ((GW2ViewModel)DataContext).AddNewGroupCmd((RegisterGroupType)((FrameworkElement)sender).Tag);
        }
    }
}
