using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Common.UserControls;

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
            EditableTextBlock edit = sender as EditableTextBlock;
            if (edit.IsEditable)
            {
                // SetCurrentValue is used so a binding on IsInEditMode is not replaced.
                edit.SetCurrentValue(EditableTextBlock.IsInEditModeProperty, true);
            }
        }
    }
}
