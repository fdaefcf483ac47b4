/*
 * Gives typed access to the shell's settings: the recent project paths and three panel visibility
 * flags, each stored under its own property name. The flags default to true. RecentFileList has no
 * default value, so its getter can return null, and the RecentFiles constructor accepts that.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Dalmemex.Configurator.Properties
{
    /// <summary>
    /// Shell settings, kept in the user's settings file between runs.
    /// </summary>
    internal sealed class Workspace : ApplicationSettingsBase
    {
        /// <summary>
        /// All callers share one synchronized instance, so reads and writes from several threads do
        /// not interleave.
        /// </summary>
        public static Workspace Default { get; } = (Workspace)Synchronized(new Workspace());

        [UserScopedSetting]
        public List<string> RecentFileList
        {
            get { return (List<string>)this["RecentFileList"]; }
            set { this["RecentFileList"] = value; }
        }

        /// <summary>
        /// The default string "True" is parsed as a bool when nothing has been saved yet.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ExplorerPanelVisibility
        {
            get { return (bool)this["ExplorerPanelVisibility"]; }
            set { this["ExplorerPanelVisibility"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LogPanelVisibility
        {
            get { return (bool)this["LogPanelVisibility"]; }
            set { this["LogPanelVisibility"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ContextPanelVisibility
        {
            get { return (bool)this["ContextPanelVisibility"]; }
            set { this["ContextPanelVisibility"] = value; }
        }
    }
}
