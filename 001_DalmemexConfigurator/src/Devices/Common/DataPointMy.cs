/*
 * View model for one data point: a name, a data area, a data format and an offset, plus an IO
 * address or tag and extra property bits. The second constructor fixes the format to binary and
 * stores a bit offset in AdditionalProperties. On a tag-list update message it takes the new list
 * and keeps the selected tag only if an equal tag is in it, switching the selection to that list's
 * instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common.PlcApplication;
using Caliburn.Micro;
using Dalmemex.ZBUS;

namespace Dalmemex.Configurator.Devices.Common
{
  [DebuggerDisplay("Name = {Name}")]
  public class DataPointMy : CfgViewModelBase,
    IHandle<OnPlcAppTagListUpdatedMessage>
  {
    public uint Id { get; set; }
    /// <summary>
    /// Тип используемых данных
    /// </summary>
    public DataAreaType AreaType { get; private set; }

    /// <summary>
    /// Формат данных в адресуемом регистрах контроллера
    /// </summary>
    public SystemDataType DataType { get; private set; }

    /// <summary>
    /// Адрес I/O или тег 
    /// </summary>
    private string ioAddress = string.Empty;
    public string IOAddress
    {
      get
      {
        return ioAddress;
      }
      set
      {
        Set(ref ioAddress, value);
      }
    }

    /// <summary>
    /// Доп. данные
    /// </summary>
    private uint additionalProperties;
    public uint AdditionalProperties
    {
      get
      {
        return additionalProperties;
      }
      set
      {
        Set(ref additionalProperties, value);
      }
    }

    /// <summary>
    /// Относительные смещения в области записи
    /// </summary>
    private uint relativeOffset;
    public uint RelativeOffset
    {
      get
      {
        return relativeOffset;
      }
      set
      {
        Set(ref relativeOffset, value);
      }
    }

    public ObservableCollection<IsaVariable> TagList { get; private set; } = new ObservableCollection<IsaVariable>();
    private IsaVariable selectedTag;
    public IsaVariable SelectedTag 
    {
      get
      {
        return this.selectedTag;
      }
      set
      {
        this.Set(ref selectedTag, value);
      }
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataType">Формат данных</param>
    /// <param name="areaType">Тип данных в регистре</param>
    public DataPointMy(string name, DataAreaType areaType, SystemDataType dataType, uint relativeOffset)
    {
      this.Name = name;
      this.AreaType = areaType;
      this.DataType = dataType;
      // Writes the field directly, so no change notice is raised while constructing.
      this.relativeOffset = relativeOffset;
    }

    public DataPointMy(string name, DataAreaType areaType, uint relativeOffset, byte bitOffset)
    {
      this.Name = name;
      this.AreaType = areaType;
      this.DataType = SystemDataType.TypeBinary;
      this.relativeOffset = relativeOffset;
      // The byte widens to uint through the property setter, e.g. bit offset 5 is stored as 5.
      this.AdditionalProperties = bitOffset;
    }

    public DataPointMy(uint id, ZBusDataType type, uint desc)  // for plc
    {
    }

    public async System.Threading.Tasks.Task HandleAsync(OnPlcAppTagListUpdatedMessage message, System.Threading.CancellationToken cancellationToken)
    {
      // Replaces the list reference itself and tells the bound views.
      this.TagList = message.TagList;
      this.NotifyOfPropertyChange(nameof(TagList));

      // With no selection there is nothing to match against the new list.
      if(this.SelectedTag == null)
      {
        return;
      }

      bool isFind = false;
      foreach(var tag in this.TagList)
      {
        // Equals rather than reference identity decides the match, and the selection is moved to
        // the new list's instance, so the bound control finds its item in the current list.
        if(this.SelectedTag.Equals(tag))
        {
          this.SelectedTag = tag;
          isFind = true;
          break;
        }
      }

      // When no equal tag exists in the new list, the selection is cleared.
      if(!isFind)
      {
        this.SelectedTag = null;
      }
    }
  }
}
