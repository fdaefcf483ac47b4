using Dalmemex.Common.IEC60870;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
}
