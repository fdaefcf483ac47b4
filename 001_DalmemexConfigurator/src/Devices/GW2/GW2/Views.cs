// The GW2 screens the naming asks for beyond the XAML files: the context panel ("ContextPanel").
namespace Dalmemex.Configurator.Devices.GW2.GW2
{
    public class ContextPanel : Dalmemex.Configurator.Devices.Common.ItemContextPanel { }
}
