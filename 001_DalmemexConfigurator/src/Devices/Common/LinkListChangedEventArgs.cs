/*
 * Event data telling subscribers that a link list changed, pairing the link with the kind of
 * change; both stay settable, and the constructor takes the action first.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
  /// <summary>
  /// Параметры, передаваемые в конструктор 
  /// </summary>
  public sealed class LinkListChangedEventArgs : EventArgs
  {
    private ILink link;
    public ILink Link
    {
      get
      {
        return this.link;
      }
      set
      {
        this.link = value;
      }
    }

    public ChangedAction Action
    {
      get;
      set;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    public LinkListChangedEventArgs(ChangedAction action, ILink link)
    {
      this.Link = link;
      this.Action = action;
    }
  }
}
