using System.Windows;
using Dalmemex.Configurator.Workspace.ViewModels;

namespace Dalmemex.Configurator.Workspace.Views
{
    public partial class WorkspaceView : Window
    {
        public WorkspaceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A TreeView's selected item can't be bound, so the explorer tells the shell of it here.
        /// </summary>
        private void ExplorerTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((WorkspaceViewModel)DataContext).SetSelectedItem(e.NewValue);
        }
    }
}
