/*
 * Code-behind of the UserDef port settings page; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    public partial class ComTaskUserDefPortSettings : UserControl
    {
        public ComTaskUserDefPortSettings()
        {
            InitializeComponent();
        }
    }
}
