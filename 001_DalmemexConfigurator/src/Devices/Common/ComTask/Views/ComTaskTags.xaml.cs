/*
 * Code-behind of the shared task tag page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common.ComTask.Views
{
    public partial class ComTaskTags : UserControl
    {
        public ComTaskTags()
        {
            InitializeComponent();
        }
    }
}
