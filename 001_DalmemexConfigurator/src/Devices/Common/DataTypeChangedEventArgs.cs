/*
 * Event data carrying a data point and a new data type code as a raw byte; both stay settable
 * after construction, and neither is checked.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
  public class DataTypeChangedEventArgs : EventArgs
  {
    private IDataPoint dataPoint;
    public IDataPoint DataPoint
    {
      get
      {
        return this.dataPoint;
      }
      set
      {
        this.dataPoint = value;
      }
    }

    private byte dataType;
    public byte DataType
    {
      get
      {
        return this.dataType;
      }
      set
      {
        this.dataType = value;
      }
    }

    public DataTypeChangedEventArgs(IDataPoint dataPoint, byte dataType)
    {
      this.DataPoint = dataPoint;
      this.DataType = dataType;
    }
  }
}
