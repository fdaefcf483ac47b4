// The views of the CPU2's own CP-master task: those of the common CP-master task.

namespace Dalmemex.Configurator.Devices.CPU2.ComTask.Views.CPU2ComTaskCPMaster
{
    /// <summary>
    /// The CPU2 CP-master task shows the common option content as its main panel.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.CPU2.ComTask.Views.CPU2ComTaskCPMaster.Design
{
    using Dalmemex.Common;

    /// <summary>
    /// The General page is the shared task view, as for the common CP-master task.
    /// </summary>
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// Port settings use the redundant-port variant of the shared page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskRedundPortSettings { }

    public class Devices : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskDevices
    {
        /// <summary>
        /// Four relay module types; the first, O4DO08R1, is preselected in the device list.
        /// </summary>
        public Devices() : base(DeviceType.kDeviceTypeO4DO08R1, DeviceType.kDeviceTypeO6DO12R1, DeviceType.kDeviceTypeR24A8, DeviceType.kDeviceTypeR28A8) { }
    }
}

namespace Dalmemex.Configurator.Devices.CPU2.ComTask.Views.CPU2ComTaskCPMaster.Debugging
{
    /// <summary>
    /// Debugging tags come through the shared tag view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}
