using System;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Modbus RTU slave link; signals test for it to pick their Modbus variant.
    /// </summary>
    public interface ILinkModbusRTU : ILink, IDisposable
    {
    }
}
