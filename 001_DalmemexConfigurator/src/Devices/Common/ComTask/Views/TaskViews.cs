// The views the communication tasks' names ask for ("<Task>.Content", "<Task>.Design.General", ...):
// each is the shared view of its page under the name of the task's view model.

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncIO
{
    /// <summary>
    /// The AsyncIO main panel reuses the common option content view.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    /// <summary>
    /// The AsyncIO context panel reuses the common item context panel.
    /// </summary>
    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncIO.Design
{
    /// <summary>
    /// The AsyncIO General page is the ComTaskGeneral view that every task here shares.
    /// </summary>
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// AsyncIO takes the plain port settings page, not the redundant one.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncIO.Debugging
{
    /// <summary>
    /// AsyncIO tags while debugging come from the shared ComTaskTags view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncTrassa
{
    /// <summary>
    /// AsyncTrassa gets the same Content and ContextPanel pair as AsyncIO.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    /// <summary>
    /// The AsyncTrassa context panel is again the common item panel.
    /// </summary>
    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncTrassa.Design
{
    /// <summary>
    /// The General page for AsyncTrassa is the same shared ComTaskGeneral view.
    /// </summary>
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// AsyncTrassa uses plain port settings, while Trassa below uses the redundant page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskAsyncTrassa.Debugging
{
    /// <summary>
    /// The AsyncTrassa TagViewer reuses the shared tag view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCCPU
{
    /// <summary>
    /// The CCPU task main panel is the common option content.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCCPU.Design
{
    /// <summary>
    /// The CCPU General page is the shared ComTaskGeneral.
    /// </summary>
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// CCPU port settings use the plain page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCCPU.Debugging
{
    /// <summary>
    /// The CCPU debugging tag view is the shared tag view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCPMaster
{
    /// <summary>
    /// The CPMaster main panel is the same common option content as above.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCPMaster.Design
{
    using Dalmemex.Common;

    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// CPMaster is one of three tasks here on the redundant port settings page, with Trassa and
    /// ZBusMaster.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskRedundPortSettings { }

    /// <summary>
    /// Devices page of CPMaster; the base constructor is protected, so the accepted types can only
    /// be given through a subclass like this.
    /// </summary>
    public class Devices : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskDevices
    {
        /// <summary>
        /// Four relay module types in this order; O4DO08R1 is preselected, and the same list
        /// appears in the CPU2's CP-master Devices view.
        /// </summary>
        public Devices() : base(DeviceType.kDeviceTypeO4DO08R1, DeviceType.kDeviceTypeO6DO12R1, DeviceType.kDeviceTypeR24A8, DeviceType.kDeviceTypeR28A8) { }
    }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCPMaster.Debugging
{
    /// <summary>
    /// CPMaster debugging tags come through the shared tag view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCross
{
    /// <summary>
    /// The Cross task main panel is the common option content.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCross.Design
{
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// Cross uses the plain port settings page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskCross.Debugging
{
    /// <summary>
    /// Cross debugging tags come through the shared view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbMServer
{
    /// <summary>
    /// MdbMServer main panel; its pages match those of AsyncIO.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbMServer.Design
{
    /// <summary>
    /// The MdbMServer General page is the shared one.
    /// </summary>
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// MdbMServer uses the plain port settings page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbMServer.Debugging
{
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbServer
{
    /// <summary>
    /// MdbServer main panel; its pages also match those of AsyncIO: General, plain port settings
    /// and TagViewer.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbServer.Design
{
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// MdbServer uses the plain port settings page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskMdbServer.Debugging
{
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskRemoteIO
{
    /// <summary>
    /// RemoteIO design pages are General, Devices and IOTagBinding.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskRemoteIO.Design
{
    using Dalmemex.Common;

    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// When its data context is a ComTaskRemoteIOViewModel, Add and Remove go to
    /// AddNewRemoteIODeviceCmd and RemoveRemoteIODeviceCmd.
    /// </summary>
    public class Devices : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskDevices
    {
        /// <summary>
        /// GW2 is the only type, so the selector holds one preselected entry.
        /// </summary>
        public Devices() : base(DeviceType.GW2) { }
    }

    /// <summary>
    /// IOTagBinding is the shared tag view, the same class the Debugging TagViewer derives from.
    /// </summary>
    public class IOTagBinding : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskRemoteIO.Debugging
{
    /// <summary>
    /// RemoteIO debugging tags come through the shared view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskTrassa
{
    /// <summary>
    /// Trassa gets Content, ContextPanel, General and the redundant port settings page.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskTrassa.Design
{
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// Trassa port settings use the redundant page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskRedundPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskUserDef
{
    /// <summary>
    /// The UserDef main panel is the common option content.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskUserDef.Design
{
    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    /// <summary>
    /// UserDef is the only task here on the UserDef port settings page.
    /// </summary>
    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskUserDefPortSettings { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskUserDef.Debugging
{
    /// <summary>
    /// UserDef debugging tags come through the shared tag view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskZBusMaster
{
    /// <summary>
    /// ZBusMaster pages: General, redundant port settings, Devices, IOTagBinding and TagViewer.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskZBusMaster.Design
{
    using Dalmemex.Common;

    public class General : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskGeneral { }

    public class ComPortSettings : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskRedundPortSettings { }

    public class Devices : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskDevices
    {
        /// <summary>
        /// Four ZBus slave kinds in this order; ZBusSlaveDiscr is preselected, and Add sends the
        /// picked one to the data context's AddNewSlaveDeviceCmd unless that context is a
        /// ComTaskRemoteIOViewModel.
        /// </summary>
        public Devices() : base(DeviceType.ZBusSlaveDiscr, DeviceType.ZBusSlaveAnalog, DeviceType.ZBusSlaveAnalogDiscr, DeviceType.ZBusSlaveCounter) { }
    }

    /// <summary>
    /// IOTagBinding reuses the tag view, as it does for RemoteIO.
    /// </summary>
    public class IOTagBinding : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.Common.ComTask.ComTaskZBusMaster.Debugging
{
    /// <summary>
    /// ZBusMaster debugging tags come through the shared view.
    /// </summary>
    public class TagViewer : Dalmemex.Configurator.Devices.Common.ComTask.Views.ComTaskTags { }
}
