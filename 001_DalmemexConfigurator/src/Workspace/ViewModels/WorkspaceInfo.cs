using Caliburn.Micro;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
    /// <summary>
    /// Visibility of the shell panels; every panel is shown at start.
    /// </summary>
    internal class WorkspaceInfo : PropertyChangedBase
    {
        private bool explorerPanelVisibility = true;
        private bool logPanelVisibility = true;
        private bool contextPanelVisibility = true;

        public bool ExplorerPanelVisibility
        {
            get { return explorerPanelVisibility; }
            set { Set(ref explorerPanelVisibility, value); }
        }

        public bool LogPanelVisibility
        {
            get { return logPanelVisibility; }
            set { Set(ref logPanelVisibility, value); }
        }

        public bool ContextPanelVisibility
        {
            get { return contextPanelVisibility; }
            set { Set(ref contextPanelVisibility, value); }
        }
    }
}
