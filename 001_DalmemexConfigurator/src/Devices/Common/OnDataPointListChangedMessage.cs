/*
 * Message published by register groups whenever a register is added or removed; it exposes an
 * action and a data point list.
 */
using System.Collections.Generic;
using Dalmemex.Configurator.Devices.Common.PlcApplication;

namespace Dalmemex.Configurator.Devices.Common
{
  class OnDataPointListChangedMessage
  {
    public IList<DataPointMy> DataPointList { get; private set; }
    public ChangedAction Action { get; set; }

    public OnDataPointListChangedMessage(ChangedAction action, IDataPoint dataPoint)
    {
    }
  }
}
