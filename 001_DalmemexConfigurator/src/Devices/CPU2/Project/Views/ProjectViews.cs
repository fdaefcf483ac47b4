// The project screens the naming asks for: the context panel ("ContextPanel") of the project node.
namespace Dalmemex.Configurator.Devices.CPU2.Project.Views.Project
{
    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}
