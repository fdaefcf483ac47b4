using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmemex.Configurator.Common.UserControls;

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
            EditableTextBlock edit = sender as EditableTextBlock;
            if (edit.IsEditable)
            {
                // SetCurrentValue sets the value while leaving any existing binding on
                // IsInEditModeProperty in place.
                edit.SetCurrentValue(EditableTextBlock.IsInEditModeProperty, true);
            }
        }
    }
}
