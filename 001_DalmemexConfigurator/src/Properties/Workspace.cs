using System.Collections.Generic;
using System.Configuration;

namespace Dalmemex.Configurator.Properties
{
    /// <summary>
    /// Shell settings, kept in the user's settings file between runs.
    /// </summary>
    internal sealed class Workspace : ApplicationSettingsBase
    {
        public static Workspace Default { get; } = (Workspace)Synchronized(new Workspace());

        [UserScopedSetting]
        public List<string> RecentFileList
        {
            get { return (List<string>)this["RecentFileList"]; }
            set { this["RecentFileList"] = value; }
        }
    }
}
