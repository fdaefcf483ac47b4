using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Shared by the explorer items with no context panel of their own; each model type gets its
    /// "ContextPanel" view as a subclass named after it.
    /// </summary>
    public partial class ItemContextPanel : UserControl
    {
        public ItemContextPanel()
        {
            InitializeComponent();
        }
    }
}
