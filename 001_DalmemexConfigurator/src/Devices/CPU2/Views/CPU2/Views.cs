// The CPU2 screens the naming asks for beyond the XAML files: the "Content" view and the views that
// show the same page in another mode (Design.*, Debugging.*, ContextPanelViews.Debug).
namespace Dalmemex.Configurator.Devices.CPU2.Views.CPU2
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }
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
