/*
 * Handler signature for events that report a change of the advanced mode.
 */
namespace Dalmemex.Configurator.Core
{
    public delegate void AdvancedModeChangedEventHandler(object sender, AdvancedModeChangedEventArgs e);
}
