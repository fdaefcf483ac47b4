// The screens the remote gateway's name asks for: the GW2's own content and the shared context panel.
namespace Dalmemex.Configurator.Devices.RemoteGW2.RemoteGW2
{
    public class Content : Dalmemex.Configurator.Devices.GW2.GW2.Content { }

    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}
