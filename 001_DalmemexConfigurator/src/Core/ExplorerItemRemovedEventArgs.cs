/*
 * Event data naming the explorer item that was removed; the item is fixed at construction.
 */
using System;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Core
{
    public class ExplorerItemRemovedEventArgs : EventArgs
    {
        public IExplorerItem Item { get; private set; }

        public ExplorerItemRemovedEventArgs(IExplorerItem item)
        {
            Item = item;
        }
    }
}
