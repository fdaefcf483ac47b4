using System;

namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// ISaGRAF link; signals test for it to pick their ISaGRAF variant.
    /// </summary>
    public interface ILinkIsagraf : ILink, IDisposable
    {
    }
}
