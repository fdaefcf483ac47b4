/*
 * Builds a named folder node for the configurator's explorer tree. One constructor makes an empty
 * folder. One attaches a view model with the names of the view and context-panel view that show
 * it. One fills the folder from a list of child items, passing each item to AddChildItem.
 */
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using System;
using System.Collections.Generic;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
  internal class ExplorerFolderViewModel : CfgViewModelBase, IExplorerFolder
  {
    public ExplorerFolderViewModel (string name) : base ()
    {
      this.Name = name ?? throw new ArgumentNullException ();
    }

    public ExplorerFolderViewModel (string name, CfgViewModelBase viewModel, string view = "Content", string contextPanelView = "ContextPanel") :
      this (name)
    {
      this.ViewModel = viewModel ?? throw new ArgumentNullException ();
      this.View = view ?? throw new ArgumentNullException ();
      this.ContextPanelView = contextPanelView ?? throw new ArgumentNullException ();
    }

    public ExplorerFolderViewModel (string title, List<IExplorerItem> childItems) :
      this (title)
    {
      ThrowIf.Argument.IsNull (title, nameof (title));
      ThrowIf.Argument.IsNull (childItems, nameof (childItems));

      foreach (IExplorerItem item in childItems)
      {
        this.AddChildItem (item);
      }
    }

    /// <summary>
    /// Null children are rejected, but nothing checks for duplicates, so the same item can be added
    /// twice.
    /// </summary>
    public void AddChildItem (IExplorerItem childItem)
    {
      ThrowIf.Argument.IsNull (childItem, nameof (childItem));

      this.ChildItems.Add (childItem);
    }
  }
}
