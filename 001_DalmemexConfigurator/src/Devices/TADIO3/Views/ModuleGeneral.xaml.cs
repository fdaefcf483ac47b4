/*
 * General page that the Config and Design General views of TADIO3 modules subclass.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.TADIO3.Views
{
    public partial class ModuleGeneral : UserControl
    {
        public ModuleGeneral()
        {
            InitializeComponent();
        }
    }
}
