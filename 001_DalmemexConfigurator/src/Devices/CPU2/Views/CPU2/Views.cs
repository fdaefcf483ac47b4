// The CPU2 screens the naming asks for beyond the XAML files: the "Content" view, the context panel
// of its device configuration folder ("ContextPanel"), the empty Config.FactoryReset and
// Config.FirmwareUpdate pages, and the views that show the same page in another mode (Design.*,
// Debugging.*, ContextPanelViews.Debug).
namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.Config
{
    public class FactoryReset : System.Windows.Controls.UserControl { }

    public class FirmwareUpdate : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.ContextPanelViews
{
    public class Debug : Config { }
}

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.Design
{
    public class General : Config.General { }

    public class Ethernet : Config.Ethernet { }

    public class Redundancy : Config.Redundancy { }

    public class DateTime : Config.DateTime { }
}

namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2.Debugging
{
    public class Ethernet : Config.Ethernet { }

    public class Redundancy : Config.Redundancy { }

    public class PlcProgMgmt : Config.PlcProgMgmt { }

    public class Diagnostics : Config.Diagnostics { }
}
