/*
 * Adds an IP address list and three limit values; MaximumLengthOfApdu is 32-bit, the other two
 * 16-bit.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface ILink104 : ILinkIEC60870
    {
        List<IPAddress> IpAddressList { get; }
        UInt16 MaximumDifferenceReceiveSequenceNumber { get; set; }
        UInt16 LatestAckAfterNumberOfLFormat { get; set; }
        Int32 MaximumLengthOfApdu { get; set; }
    }
}
