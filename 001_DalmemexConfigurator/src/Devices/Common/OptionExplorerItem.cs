/*
 * Node of an option explorer tree, holding a title, a view id, child nodes, and selection and
 * expansion flags. The flags are plain properties that raise no change notification.
 */
using System.Collections.Generic;
using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.Common
{
    public class OptionExplorerItem
    {
        public string Title { get; }

        /// <summary>
        /// The property is get-only, but the list itself can change, and AddChild appends without
        /// checking for duplicates.
        /// </summary>
        public List<OptionExplorerItem> ChildItems { get; } = new List<OptionExplorerItem>();

        public bool IsSelected { get; set; }

        public bool IsExpanded { get; set; }

        public int ViewId { get; }

        public OptionExplorerItem(string title, int viewId)
        {
            this.Title = title;
            this.ViewId = viewId;
        }

        public void AddChild(OptionExplorerItem child)
        {
            this.ChildItems.Add(child);
        }
    }
}
