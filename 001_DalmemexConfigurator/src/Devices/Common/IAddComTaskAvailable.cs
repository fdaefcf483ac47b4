/*
 * No access modifier, so the interface is internal to this assembly.
 */
using System.Collections.Generic;

namespace Dalmemex.Configurator.Devices.Common
{
    interface IAddComTaskAvailable
    {
        List<Dalmemex.Common.ComTaskType> GetAvailableComTaskTypes();
    }
}
