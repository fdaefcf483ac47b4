/*
 * Keeps a bounded, duplicate-free list of recently used devices, oldest first. The constructor
 * loads only supported devices from a saved list, and GetRecentDeviceList hands out a separate
 * list that holds the same device objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  internal class RecentDevices
  {
    public List<OnlineAccessableDevice> DeviceCollection { get; private set; } = new List<OnlineAccessableDevice>();

    public RecentDevices (List<OnlineAccessableDevice> recentDeviceList)
    {
      if (recentDeviceList != null)
      {
        foreach (OnlineAccessableDevice device in recentDeviceList)
        {
          if (OnlineAccessableDevice.IsSupported (device))
          {
            this.AddRecentDevice (device);
          }
        }
      }
    }

    public List<OnlineAccessableDevice> GetRecentDeviceList ()
    {
      List<OnlineAccessableDevice> shallowCopy = new List<OnlineAccessableDevice> ();
      foreach (OnlineAccessableDevice device in this.DeviceCollection)
      {
        shallowCopy.Add (device);
      }
      return shallowCopy;
    }

    public void AddRecentDevice (OnlineAccessableDevice device)
    {
      ThrowIf.Argument.IsNull (device, nameof (device));

      if (this.DeviceCollection.Contains (device)) return;

      // The cap is 255: when the list is full, the oldest entry at index 0 is dropped before
      // appending, so the count stays at 255. A duplicate returns earlier and evicts nothing.
      if (this.DeviceCollection.Count >= 255) this.DeviceCollection.RemoveAt (0);
      this.DeviceCollection.Add (device);
    }

    public void Clear ()
    {
      this.DeviceCollection.Clear ();
    }
  }
}
