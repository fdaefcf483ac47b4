/*
 * Holds the choice made in an add-communication-task dialog. On construction it asks the given
 * context which task types it can take, lists them, and selects the first one; selecting a type
 * also sets the name to that type's text. CanAddComTask is false while the name is blank or the
 * type is None, and both setters raise its change notice. AddComTask only closes the view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  internal sealed class AddComTaskViewModel: CfgViewModelBase
  {
    public ObservableCollection<ComTaskType> ComTaskTypeCollection { get; set; } = new ObservableCollection<ComTaskType>();

    /// <summary>
    /// Set once in the constructor and never null afterwards; it is the only source of the offered
    /// task types.
    /// </summary>
    private IAddComTaskAvailable context;

    private ObservableCollection<string> comPortCollection = new ObservableCollection<string>();

    /// <summary>
    /// Kept as "TaskName" when the first offered type equals the field's default value, because Set
    /// then reports no change and the name is not replaced.
    /// </summary>
    private string comTaskName = "TaskName";
    public string ComTaskName
    {
      get
      {
        return this.comTaskName;
      }
      set
      {
        if (Set(ref comTaskName, value))
        {
          this.NotifyOfPropertyChange("CanAddComTask");
        }
      }
    }

    private ComTaskType selectedComTaskType;
    public ComTaskType SelectedComTaskType
    {
      get
      {
        return this.selectedComTaskType;
      }
      set
      {
        if (Set(ref selectedComTaskType, value))
        {
          // Picking a type overwrites any name typed so far with that type's text; the name setter
          // then refreshes CanAddComTask.
          this.ComTaskName = ComTaskTypeHelper.ToString(this.selectedComTaskType);
        }
      }
    }

    public bool CanAddComTask
    {
      get
      {
        return !(string.IsNullOrWhiteSpace(this.ComTaskName) || this.SelectedComTaskType == ComTaskType.None);
      }
    }

    public AddComTaskViewModel(IAddComTaskAvailable context)
      : base()
    {
      if (context == null)
      {
        // A null context is rejected before any list is built.
        throw new ArgumentException();
      }

      this.context = context;

      UpdateAvailableComTaskTypes();
      // With an empty list, FirstOrDefault yields the enum's default value.
      this.SelectedComTaskType = this.ComTaskTypeCollection.FirstOrDefault();
    }

    private void UpdateAvailableComTaskTypes()
    {
      // Cleared first so that a repeated call replaces the list instead of appending duplicates.
      this.ComTaskTypeCollection.Clear();
      foreach (ComTaskType availableComTaskType in this.context.GetAvailableComTaskTypes())
      {
        this.ComTaskTypeCollection.Add(availableComTaskType);
      }
    }

    public void AddComTask()
    {
      // The close is started but not awaited.
      this.TryCloseAsync();
    }
  }
}
