/*
 * Backs the shell's panel toggles. Each field starts from the saved setting. Each setter writes
 * the setting back only when Set reports a real change and has raised PropertyChanged.
 */
using Caliburn.Micro;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
    /// <summary>
    /// Visibility of the shell panels, kept in the workspace settings (every panel is shown on first start).
    /// </summary>
    internal class WorkspaceInfo : PropertyChangedBase
    {
        /// <summary>
        /// The values are read once, when the object is built, so a later change made straight to
        /// the settings is not seen here.
        /// </summary>
        private bool explorerPanelVisibility = Properties.Workspace.Default.ExplorerPanelVisibility;
        private bool logPanelVisibility = Properties.Workspace.Default.LogPanelVisibility;
        private bool contextPanelVisibility = Properties.Workspace.Default.ContextPanelVisibility;

        public bool ExplorerPanelVisibility
        {
            get { return explorerPanelVisibility; }
            // Set returns false for an equal value, so setting the same value again neither
            // notifies nor touches the setting.
            set { if (Set(ref explorerPanelVisibility, value)) Properties.Workspace.Default.ExplorerPanelVisibility = value; }
        }

        public bool LogPanelVisibility
        {
            get { return logPanelVisibility; }
            set { if (Set(ref logPanelVisibility, value)) Properties.Workspace.Default.LogPanelVisibility = value; }
        }

        public bool ContextPanelVisibility
        {
            get { return contextPanelVisibility; }
            set { if (Set(ref contextPanelVisibility, value)) Properties.Workspace.Default.ContextPanelVisibility = value; }
        }
    }
}
