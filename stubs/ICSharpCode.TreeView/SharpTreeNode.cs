// Stands in for ICSharpCode.TreeView's SharpTreeNode (outside library, not served): a tree node with
// Text, a model and children that can be loaded lazily.
using System.Collections.ObjectModel;

namespace ICSharpCode.TreeView
{
    public class SharpTreeNode
    {
        private readonly ObservableCollection<SharpTreeNode> children = new ObservableCollection<SharpTreeNode>();

        public virtual object Text
        {
            get { return null; }
        }

        /// <summary>
        /// When set, LoadChildren runs once, on the first read of Children.
        /// </summary>
        public bool LazyLoading { get; set; }

        public ObservableCollection<SharpTreeNode> Children
        {
            get
            {
                if (LazyLoading)
                {
                    LazyLoading = false;
                    LoadChildren();
                }
                return children;
            }
        }

        protected virtual object GetModel()
        {
            return null;
        }

        protected virtual void LoadChildren()
        {
        }
    }
}
