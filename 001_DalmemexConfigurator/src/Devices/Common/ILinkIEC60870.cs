/*
 * Shared IEC 60870 link settings: one-byte structure lengths for the ASDU address, information
 * object address and reason fields.
 */
using System;

using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface ILinkIEC60870 : ILink, IDisposable
    {
        byte AsduAddressStructureLength { get; set; }
        byte InformationObjectAddressStructureLength { get; set; }
        byte ReasonStructureLength { get; set; }
    }
}
