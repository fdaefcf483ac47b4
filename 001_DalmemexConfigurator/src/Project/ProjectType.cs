using System;

namespace Dalmemex.Configurator.Project
{
    /// <summary>
    /// A project kind offered by the new-project dialog: its name, the GUID stored in the
    /// project file and the IProject class registered under that GUID.
    /// </summary>
    public class ProjectType
    {
        public string Name { get; set; }

        public string GUID { get; set; }

        public Type Type { get; set; }
    }
}
