// The project screens the naming asks for: the main panel ("Content") and the context panel
// ("ContextPanel") of the project node; the project has no options, so both show its name.
namespace Dalmemex.Configurator.Devices.CPU2.Project.Views.Project
{
    public class Content : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}
