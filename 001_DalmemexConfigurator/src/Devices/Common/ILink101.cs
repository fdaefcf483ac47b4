/*
 * Adds a 16-bit link address and its structure length in one byte.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface ILink101 : ILinkIEC60870
    {
        UInt16 LinkAddress { get; set; }
        byte LinkAddressStructureLength { get; set; }
    }
}
