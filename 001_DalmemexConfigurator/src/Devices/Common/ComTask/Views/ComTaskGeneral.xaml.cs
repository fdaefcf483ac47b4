/*
 * Code-behind of the shared task General page; it only loads XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    public partial class ComTaskGeneral : UserControl
    {
        public ComTaskGeneral()
        {
            InitializeComponent();
        }
    }
}
