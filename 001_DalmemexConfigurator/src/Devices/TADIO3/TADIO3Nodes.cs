/*
 * Builds a lazily expanded tree with a TADIO3RC device at the root, one child per cell in its
 * ComponentList and, under each cell, one child per channel in its ChannelList. Each node displays
 * its view model's Name. Because the root and cell constructors set LazyLoading, LoadChildren runs
 * only when that node first needs its children.
 */
using ICSharpCode.TreeView;
using Dalmemex.Configurator.Devices.CellularDevice.Cell;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    /// <summary>
    /// Leaf node: it does not override LoadChildren, so it adds no children, and GetModel hands
    /// back the wrapped channel view model.
    /// </summary>
    internal class ChannelNode : SharpTreeNode
    {
        ChannelBaseViewModel channel;

        protected override object GetModel()
        {
            return channel;
        }

        public override object Text
        {
            get
            {
                return channel.Name;
            }
        }

        public ChannelNode(ChannelBaseViewModel channel)
        {
            this.channel = channel;
        }
    }

    /// <summary>
    /// Unlike the root and channel nodes, this node does not override GetModel.
    /// </summary>
    internal class CellNode : SharpTreeNode
    {
        CellBaseViewModel cell;

        public override object Text
        {
            get
            {
                return cell.Name;
            }
        }


        public CellNode(CellBaseViewModel cell)
        {
            this.cell = cell;
            this.LazyLoading = true;
        }

        protected override void LoadChildren()
        {
            // An exception while enumerating ChannelList is swallowed, leaving the cell with
            // whatever channels were added before it, possibly none.
            try
            {
                foreach (ChannelBaseViewModel channel in cell.ChannelList)
                {
                    this.Children.Add(new ChannelNode(channel));
                }
            }
            catch { }
        }
    }

    internal class TADIO3RCRootNode : SharpTreeNode
    {
        TADIO3RCViewModel device;

        protected override object GetModel()
        {
            return device;
        }

        public override object Text
        {
            get
            {
                return device.Name;
            }
        }

        public TADIO3RCRootNode(TADIO3RCViewModel device)
        {
            this.device = device;
            // The cells are added on first expansion, one CellNode per cell.
            this.LazyLoading = true;
        }

        protected override void LoadChildren()
        {
            // There is no exception handling here, so a failure while enumerating ComponentList
            // reaches the caller that expanded the node.
            foreach (CellBaseViewModel cell in device.ComponentList)
            {
                this.Children.Add(new CellNode(cell));
            }
        }
    }
}
