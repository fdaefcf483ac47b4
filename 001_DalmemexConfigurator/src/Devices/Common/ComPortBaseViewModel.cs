/*
 * Base for port view models: it fixes an id and a required name at construction, starts collapsed,
 * and leaves the port type and the list of task types it can run to each subclass.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  public abstract class ComPortBaseViewModel : CfgViewModelBase
  {
    public int Id
    {
      get; private set;
    }

    public bool InUse { get; set; }

    public abstract ComPortType Type { get; }

    public abstract List<ComTaskType> AvailableComTaskList { get; }

    protected ComPortBaseViewModel(int id, string name)
    {
      Name = name ?? throw new ArgumentNullException();
      Id = id;
      IsExpanded = false;
    }
  }
}
