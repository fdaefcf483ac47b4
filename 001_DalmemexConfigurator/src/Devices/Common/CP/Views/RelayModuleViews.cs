// The views the relay modules' names ask for ("<Module>.Content", "<Module>.ContextPanel"): each is
// the shared view of its page under the name of the module's view model.

namespace Dalmemex.Configurator.Devices.Common.CP.O4DO08R1
{
    public class Content : Views.RelayModuleContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.CP.O6DO12R1
{
    public class Content : Views.RelayModuleContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.CP.R24A8
{
    public class Content : Views.RelayModuleContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.CP.R28A8
{
    public class Content : Views.RelayModuleContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}
