/*
 * View model for an Ethernet port: it holds address, mask and gateway as IPAddress values, each
 * with a string twin for text binding. Setting a string parses it and throws on bad text, leaving
 * the stored value unchanged. Setting an IPAddress raises change notices for both forms. Type is
 * always Ethernet, the task list starts empty, and the port starts expanded, unlike the base
 * default.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  internal sealed class EthernetPortViewModel : ComPortBaseViewModel
  {
    public override ComPortType Type
    {
      get
      {
        return ComPortType.Ethernet;
      }
    }

    private IPAddress ipAddress = new IPAddress(0);
    public IPAddress IpAddress
    {
      get
      {
        return ipAddress;
      }
      set
      {
        if (Set(ref ipAddress, value))
        {
          NotifyOfPropertyChange("IpAddressStr");
        }
      }
    }

    public string IpAddressStr
    {
      get
      {
        return IpAddress.ToString();
      }
      set
      {
        // TryParse also accepts IPv6 text and short IPv4 forms, e.g. "10" reads as 0.0.0.10.
        if (IPAddress.TryParse(value, out IPAddress ipAddress))
        {
          IpAddress = ipAddress;
        }
        else
        {
          // Thrown before any assignment, so IpAddress keeps its previous value.
          throw new ArgumentException("Некорректный адрес");
        }
        NotifyOfPropertyChange("IpAddressStr");
      }
    }

    private IPAddress ipMask = new IPAddress(0);
    public IPAddress IpMask
    {
      get
      {
        return ipMask;
      }
      set
      {
        if (Set(ref ipMask, value))
        {
          NotifyOfPropertyChange("IpMaskStr");
        }
      }
    }

    public string IpMaskStr
    {
      get
      {
        return IpMask.ToString();
      }
      set
      {
        // Parsed the same way as the address, so the mask is not checked for contiguous bits.
        if (IPAddress.TryParse(value, out IPAddress ipAddress))
        {
          IpMask = ipAddress;
        }
        else
        {
          throw new ArgumentException("Некорректный адрес");
        }
        // Raised even when the mask is unchanged, so bound text is reformatted.
        NotifyOfPropertyChange("IpMaskStr");
      }
    }

    private IPAddress ipGateway = new IPAddress(0);
    public IPAddress IpGateway
    {
      get
      {
        return ipGateway;
      }
      set
      {
        if (Set(ref ipGateway, value))
        {
          NotifyOfPropertyChange("IpGatewayStr");
        }
      }
    }

    public string IpGatewayStr
    {
      get
      {
        return IpGateway.ToString();
      }
      set
      {
        if (IPAddress.TryParse(value, out IPAddress ipAddress))
        {
          // Same parsing as the address; the gateway is not checked against the address or mask.
          IpGateway = ipAddress;
        }
        else
        {
          throw new ArgumentException("Некорректный адрес");
        }
        NotifyOfPropertyChange("IpGatewayStr");
      }
    }

    public override List<ComTaskType> AvailableComTaskList { get; } = new List<ComTaskType>();

    public EthernetPortViewModel(int id, string name)
      : base(id, name)
    {
      this.IsExpanded = true;
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
