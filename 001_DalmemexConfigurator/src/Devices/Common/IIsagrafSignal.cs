namespace Dalmemex.Configurator.Devices.Common
{
}
