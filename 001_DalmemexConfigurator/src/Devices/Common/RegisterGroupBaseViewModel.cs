/*
 * Base view model for a group of consecutive device registers polled together. Registers live in
 * DataPointCollection with addresses counting up from StartAddress. Changing StartAddress
 * renumbers them, and setting NumberOfDataPoints trims registers from the end or appends new ones
 * of the group's type. Each such add or remove is published as an OnDataPointListChangedMessage on
 * the UI thread. Mode picks periodic or pulse polling, and ModeStr gives its display text from a
 * shared table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  public abstract class RegisterGroupBaseViewModel : CfgViewModelBase,
    IRegisterGroup, IDataPointSource
  {
    /// <summary>
    /// Shared by all groups; ModeStr indexes it, so a Mode outside these two entries makes ModeStr
    /// throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<RegisterGroupMode, string> modeCollection = new Dictionary<RegisterGroupMode, string>
      {
        { RegisterGroupMode.Periodic, "Периодический"},
        { RegisterGroupMode.Pulse, "Импульсный"}
      };

    /// <summary>
    /// Коллекция режимов опроса регистра
    /// </summary>
    public Dictionary<RegisterGroupMode, string> ModeCollection
    {
      get
      {
        return modeCollection;
      }
    }

    /// <summary>
    /// Режим опроса регистра
    /// </summary>
    private RegisterGroupMode mode;
    public RegisterGroupMode Mode
    {
      get
      {
        return mode;
      }
      set
      {
        // Set returns true only on a real change, and only then is the display text refreshed.
        if (Set(ref mode, value))
        {
          NotifyOfPropertyChange("ModeStr");
        }
      }
    }

    /// <summary>
    /// Режим опроса регистра (для отображения в DataGrid'e)
    /// </summary>
    public string ModeStr
    {
      get
      {
        return modeCollection[this.mode];
      }
    }

    /// <summary>
    /// Тип опроса регистра
    /// </summary>
    private RegisterGroupType type = RegisterGroupType.ReadCoilStatus;
    public RegisterGroupType Type
    {
      get
      {
        return type;
      }
      set
      {
        Set(ref type, value);
      }
    }

    /// <summary>
    /// Начальный адрес
    /// </summary>
    private ushort startAddress;
    public ushort StartAddress
    {
      get
      {
        return startAddress;
      }
      set
      {
        if (Set(ref startAddress, value))
        {
          // Renumbers by position, e.g. start 100 with three registers gives 100, 101, 102.
          // Convert.ToUInt16 throws OverflowException past 65535, e.g. start 65535 with two
          // registers.
          for (int i = 0; i < DataPointCollection.Count; i++)
          {
            DataPointCollection[i].Address = Convert.ToUInt16(startAddress + i);
          }
        }
      }
    }

    /// <summary>
    /// Коллекция регистров
    /// </summary>
    public ObservableCollection<RegisterViewModel> DataPointCollection
    {
      get;
    } = new ObservableCollection<RegisterViewModel>();

    /// <summary>
    /// Количество регистров
    /// </summary>
    private ushort numberOfDataPoints = 0;
    public ushort NumberOfDataPoints
    {
      get
      {
        // Reads the live collection count, not the backing field, so registers added through
        // AddRegister are counted too.
        return Convert.ToUInt16(DataPointCollection.Count);
      }
      set
      {
        // Checked before anything changes, so 0 to 100 is allowed and a rejected value leaves the
        // collection untouched.
        if (value > 100)
        {
          throw new ArgumentException("Доступные значения от 0 до 100");
        }

        // Compared with the live count, which registers added through AddRegister change too.
        numberOfDataPoints = value;
        if (numberOfDataPoints != this.DataPointCollection.Count)
        {
          // удаляем элементы
          if (numberOfDataPoints < this.DataPointCollection.Count)
          {
            // Walks backwards from the last register so the remaining indexes stay valid, e.g.
            // going from 5 to 3 removes index 4 and then index 3; each removal is announced before
            // the register leaves the collection.
            for (int i = this.DataPointCollection.Count - 1; i >= numberOfDataPoints; i--)
            {
              RegisterViewModel register = this.DataPointCollection[i];
              eventAggregator.PublishOnUIThreadAsync(new OnDataPointListChangedMessage(ChangedAction.Remove, register));
              this.DataPointCollection.RemoveAt(i);
            }
          }
          // добавляем элементы
          else if (numberOfDataPoints > this.DataPointCollection.Count)
          {
            // New addresses continue after the existing registers, e.g. start 10 with 2 registers
            // set to 4 adds 12 and 13. Each register's data type byte comes from the group's Type
            // value.
            for (int i = this.StartAddress + this.DataPointCollection.Count; i < this.StartAddress + numberOfDataPoints; i++)
            {
              RegisterViewModel register = new RegisterViewModel((ushort)i, (byte)Type);
              this.DataPointCollection.Add(register);
              // Announced after the register is in the collection; the publish is not awaited.
              eventAggregator.PublishOnUIThreadAsync(new OnDataPointListChangedMessage(ChangedAction.Add, register));
            }
          }

          // Raised only when the count actually changed.
          NotifyOfPropertyChange("NumberOfDataPoints");
        }
      }
    }

    private uint period = 1;
    public uint Period
    {
      get
      {
        return period;
      }
      set
      {
        Set(ref period, value);
      }
    }

    public List<uint> DataPointId
    {
      get;
    } = new List<uint>();

    public ObservableCollection<DataPointMy> DataPointList { get; protected set; }

    public List<IDataPointSource> DataPointSourceList { get; private set; } = new List<IDataPointSource>();

    protected RegisterGroupBaseViewModel(RegisterGroupType type) : base()
    {
      this.Name = "RegisterGroupBaseViewModel";
      this.Type = type;
      // The collection is empty here, so setting 0 changes nothing and publishes no message.
      this.NumberOfDataPoints = 0;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          // Disposes each register before clearing. Any exception is swallowed, so base disposal
          // still runs, but registers after a failing one are not disposed. No removal messages
          // are published here.
          foreach (RegisterViewModel register in this.DataPointCollection)
          {
            register.Dispose();
          }
          this.DataPointCollection.Clear();
        }
        catch
        {
          // ignored
        }
      }

      base.Dispose(disposing);
    }

    public void AddRegister(RegisterViewModel register)
    {
      // The register keeps whatever address it already has; it is not renumbered from
      // StartAddress.
      this.DataPointCollection.Add(register);
      eventAggregator.PublishOnUIThreadAsync(new OnDataPointListChangedMessage(ChangedAction.Add, register));
      // Raised so bindings reread the count that the getter takes from the collection.
      this.NotifyOfPropertyChange("NumberOfDataPoints");
    }

    public List<IDataPoint> GetDataPointList()
    {
      // A new list, so callers can change it without touching DataPointCollection; the register
      // objects themselves are shared.
      List<IDataPoint> listOfRegisters = new List<IDataPoint>();

      foreach (RegisterViewModel register in this.DataPointCollection)
      {
        listOfRegisters.Add(register);
      }

      return listOfRegisters;
    }
  }
}
