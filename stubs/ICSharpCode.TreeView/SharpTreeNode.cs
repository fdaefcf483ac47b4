// Stands in for ICSharpCode.TreeView's SharpTreeNode (outside library, not served): a tree node with
// Text, a model, children (their Parent set on add) and lazy loading of the children.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ICSharpCode.TreeView
{
    public class SharpTreeNode : INotifyPropertyChanged
    {
        private ObservableCollection<SharpTreeNode> children;
        private bool lazyLoading;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public SharpTreeNode Parent { get; private set; }

        public virtual object Text
        {
            get { return null; }
        }

        public object Model
        {
            get { return GetModel(); }
        }

        /// <summary>
        /// When set, LoadChildren runs once, on the first expansion or the first read of Children.
        /// </summary>
        public bool LazyLoading
        {
            get { return lazyLoading; }
            set
            {
                lazyLoading = value;
                RaisePropertyChanged(nameof(LazyLoading));
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                if (value)
                    EnsureLazyChildren();
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public ObservableCollection<SharpTreeNode> Children
        {
            get
            {
                if (children == null)
                {
                    children = new ObservableCollection<SharpTreeNode>();
                    children.CollectionChanged += OnChildrenChanged;
                }
                EnsureLazyChildren();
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

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void EnsureLazyChildren()
        {
            if (!lazyLoading)
                return;
            LazyLoading = false;
            LoadChildren();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SharpTreeNode node in e.OldItems)
                    node.Parent = null;
            if (e.NewItems != null)
                foreach (SharpTreeNode node in e.NewItems)
                    node.Parent = this;
        }
    }
}
