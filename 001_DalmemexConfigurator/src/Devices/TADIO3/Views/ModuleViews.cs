// The views the IO modules' names ask for ("<Module>.Content", "<Module>.Config.General", ...): each is
// the shared view of its page under the name of the module's view model.
namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3AI16
{
    /// <summary>
    /// The inherited option tree handler calls SetSelectedOption on the DataContext through
    /// dynamic, so the AI16 view model needs that method or choosing an option throws at run time.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    /// <summary>
    /// The base constructor loads ItemContextPanel's XAML, so this panel shows the same layout as
    /// every other panel declared on ItemContextPanel.
    /// </summary>
    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3AI16.Config
{
    /// <summary>
    /// These classes declare no constructor, so the base constructor's InitializeComponent loads
    /// the shared page's XAML for them.
    /// </summary>
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }

    /// <summary>
    /// Among the TADIO3 modules only AI16 and RC get a calibration page; the DI32 and DO32 config
    /// sets have FactoryReset in its place.
    /// </summary>
    public class Calibration : Views.ModuleCalibration { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3AI16.Design
{
    /// <summary>
    /// The design pages reuse the same General and Channels views as the config pages, so any
    /// change to those shared views shows in both modes.
    /// </summary>
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3AI16.Debugging
{
    /// <summary>
    /// The debugging pages reuse ModuleChannels too, so the AI16 channel layout is the same in all
    /// three modes.
    /// </summary>
    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DI32
{
    /// <summary>
    /// DI32 follows the AI16 pattern: an OptionContent whose option selection goes to the DI32 view
    /// model through SetSelectedOption.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DI32.Config
{
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }

    /// <summary>
    /// Derives from the bare UserControl rather than a shared module view, so this page brings no
    /// XAML of its own.
    /// </summary>
    public class FactoryReset : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DI32.Design
{
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DI32.Debugging
{
    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DO32
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DO32.Config
{
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }

    /// <summary>
    /// Like the DI32 page, it adds no layout to UserControl.
    /// </summary>
    public class FactoryReset : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DO32.Design
{
    public class General : Views.ModuleGeneral { }

    public class Channels : Views.ModuleChannels { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3DO32.Debugging
{
    public class Channels : Views.ModuleChannels { }

    public class Diagnostics : Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3RC
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3RC.Config
{
    public class General : Views.ModuleGeneral { }

    /// <summary>
    /// Cells and AssignCells both derive from RCCells, so the two config pages share one layout.
    /// </summary>
    public class Cells : Views.RCCells { }

    public class AssignCells : Views.RCCells { }

    public class Diagnostics : Views.ModuleDiagnostics { }

    public class Calibration : Views.ModuleCalibration { }

    public class FactoryReset : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3RC.Design
{
    public class General : Views.ModuleGeneral { }

    /// <summary>
    /// The RC module uses RCCells in all three modes where the other TADIO3 modules use
    /// ModuleChannels.
    /// </summary>
    public class Cells : Views.RCCells { }
}

namespace Dalmemex.Configurator.Devices.TADIO3.TADIO3RC.Debugging
{
    public class Cells : Views.RCCells { }

    public class Diagnostics : Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2AI16
{
    /// <summary>
    /// The TADIO3V2 modules sit in this file too, in their own namespaces, and mix views from both
    /// TADIO3V2.Views and TADIO3.Views.
    /// </summary>
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2AI16.Config
{
    /// <summary>
    /// General, Diagnostics and Calibration come from TADIO3V2.Views but Channels comes from
    /// TADIO3.Views, so editing TADIO3's ModuleChannels also changes the V2 channel pages.
    /// </summary>
    public class General : TADIO3V2.Views.ModuleGeneral { }

    public class Channels : TADIO3.Views.ModuleChannels { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }

    public class Calibration : TADIO3V2.Views.ModuleCalibration { }

    public class FactoryReset : System.Windows.Controls.UserControl { }

    /// <summary>
    /// FirmwareUpdate, like FactoryReset, builds on the bare UserControl and appears only in the
    /// TADIO3V2 config sets.
    /// </summary>
    public class FirmwareUpdate : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2AI16.Design
{
    public class General : TADIO3V2.Views.ModuleGeneral { }

    public class Channels : TADIO3.Views.ModuleChannels { }

    /// <summary>
    /// Tag binding in design mode reuses the communication task's ComTaskTags view instead of a
    /// module channel page.
    /// </summary>
    public class IOTagBinding : Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2AI16.Debugging
{
    /// <summary>
    /// In debugging, the V2 modules show their tags through ComTaskTags where the TADIO3 modules
    /// show ModuleChannels.
    /// </summary>
    public class TagViewer : Common.ComTask.Views.ComTaskTags { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DI32
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DI32.Config
{
    public class General : TADIO3V2.Views.ModuleGeneral { }

    /// <summary>
    /// Like AI16 V2, this module takes its channel page from TADIO3.Views.
    /// </summary>
    public class Channels : TADIO3.Views.ModuleChannels { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }

    public class FactoryReset : System.Windows.Controls.UserControl { }

    public class FirmwareUpdate : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DI32.Design
{
    public class General : TADIO3V2.Views.ModuleGeneral { }

    public class Channels : TADIO3.Views.ModuleChannels { }

    public class IOTagBinding : Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DI32.Debugging
{
    public class TagViewer : Common.ComTask.Views.ComTaskTags { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DO32
{
    public class Content : Dalmemex.Configurator.Devices.Common.OptionContent { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DO32.Config
{
    /// <summary>
    /// The DO32 V2 pages repeat the AI16 and DI32 V2 sets class for class: five config, three
    /// design and two debugging pages.
    /// </summary>
    public class General : TADIO3V2.Views.ModuleGeneral { }

    public class Channels : TADIO3.Views.ModuleChannels { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }

    public class FactoryReset : System.Windows.Controls.UserControl { }

    public class FirmwareUpdate : System.Windows.Controls.UserControl { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DO32.Design
{
    public class General : TADIO3V2.Views.ModuleGeneral { }

    public class Channels : TADIO3.Views.ModuleChannels { }

    public class IOTagBinding : Common.ComTask.Views.ComTaskTags { }
}

namespace Dalmemex.Configurator.Devices.TADIO3V2.TADIO3V2DO32.Debugging
{
    /// <summary>
    /// TagViewer and IOTagBinding derive from the same ComTaskTags view, so the debugging and
    /// design tag pages share one layout.
    /// </summary>
    public class TagViewer : Common.ComTask.Views.ComTaskTags { }

    public class Diagnostics : TADIO3V2.Views.ModuleDiagnostics { }
}
