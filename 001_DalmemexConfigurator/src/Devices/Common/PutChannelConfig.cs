/*
 * Handler signature for events that carry PutChannelConfigEventArgs.
 */
namespace Dalmemex.Configurator.Devices.Common
{
    public delegate void PutChannelConfigEventHandler(object sender, PutChannelConfigEventArgs e);
}
