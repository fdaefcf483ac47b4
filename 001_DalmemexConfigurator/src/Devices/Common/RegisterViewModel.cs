/*
 * A device register as a data point: it keeps an address, a threshold defaulting to 10 and a data
 * value, and always reports Register as its source type. AddSignal maps the register's data type
 * byte to a signal kind. Binary, coil and discrete get a SignalSPIViewModel; 16-bit integer,
 * 32-bit integer and float get a SignalAMIViewModel; any other type throws.
 */
using System;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Common;
using Caliburn.Micro;
using Dalmemex.Configurator.Devices.CPU2.Signals;

namespace Dalmemex.Configurator.Devices.Common
{
  /// <summary>
  /// Регистр устройства
  /// </summary>
  public class RegisterViewModel : DataPoint
  {
    public override DataSourceType DataSourceType
    {
      get
      {
        return DataSourceType.Register;
      }
    }

    /// <summary>
    /// Адрес
    /// </summary>
    private ushort address;
    public ushort Address
    {
      get
      {
        return address;
      }
      set
      {
        Set(ref address, value);
      }
    }

    private uint threshold = 10;

    public uint Threshold
    {
      get
      {
        return threshold;
      }
      set
      {
        Set(ref threshold, value);
      }
    }

    /// <summary>
    /// The data type byte goes to the base, and the address goes through its setter.
    /// </summary>
    public RegisterViewModel(ushort address, byte dataType) : base(dataType)
    {
      this.Address = address;
    }

    private object data;

    /// <summary>
    /// Returns null until SetData has stored a value.
    /// </summary>
    protected override object GetData()
    {
      return data;
    }

    protected override void SetData(object data)
    {
      // Stores the value as given, with no check against the data type, then notifies bindings of
      // Data.
      this.data = data;
      NotifyOfPropertyChange(nameof(Data));
    }

    public override void AddSignal(ILink link)
    {
      if (DataType == (byte)PropertyType.Binary)
      {
        // Each branch creates one signal for the link, appends it to SignalList and returns, so
        // one call adds at most one signal.
        ISignal signal = SignalSPIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }
      if (DataType == (byte)PropertyType.Coil)
      {
        ISignal signal = SignalSPIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }
      if (DataType == (byte)PropertyType.Integer16)
      {
        ISignal signal = SignalAMIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }
      if (DataType == (byte)PropertyType.Integer32)
      {
        ISignal signal = SignalAMIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }
      if (DataType == (byte)PropertyType.Discrete)
      {
        ISignal signal = SignalSPIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }
      if (DataType == (byte)PropertyType.Float)
      {
        ISignal signal = SignalAMIViewModel.Create(link);
        SignalList.Add(signal);
        return;
      }

      // Reached only for an unlisted type, before anything is added, so SignalList is unchanged.
      throw new ArgumentException("Неподдерживаемый тип данных", "DataType");
    }
  }
}
