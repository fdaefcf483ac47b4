/*
 * Base for every project kind. It keeps the shared project properties and a static registry of
 * project types, each registered in the container by its GUID. It saves and loads the properties
 * as XML in a fixed file, "project.prj", inside ProjectDirectory. Static Load and LoadFromPlcS
 * read only the Guid and Name from that XML to build the right subclass, then hand over to the
 * instance's Load or LoadFromPlc. A device from the PLC can also be loaded into a temporary folder
 * first. Subclasses supply GUID and Debug, and may override Save, Load, LoadFromPlc and StopDebug.
 */
using System;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Caliburn.Micro;
using System.Text;
using System.Xml;
using System.Windows;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Workspace.ViewModels;
using System.Threading.Tasks;
using ICSharpCode.TreeView;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Core;
using System.Collections.Generic;
using System.IO;

namespace Dalmemex.Configurator.Project
{
    internal abstract class ProjectBaseViewModel : CfgViewModelBase, IProject
    {
        public static string ProjectFileName = "project";
        public static string ProjectFileExtension = ".prj";
        /// <summary>
        /// Filled by RegisterProjectType. NewProjectViewModel shows this list, and its first entry
        /// is the dialog's default type.
        /// </summary>
        public static List<ProjectType> AvailableProjectTypeList = new List<ProjectType>();

        /// <summary>
        /// When set, it takes precedence over the device field in the Device getter.
        /// </summary>
        protected IProjectableDevice dbgDevice;
        protected IProjectableDevice device;

        public abstract string GUID { get; }

        public abstract Task<bool> Debug(IConnection connection);

        private string company = string.Empty;
        private string author = string.Empty;
        private DateTime createdDate = DateTime.MinValue;
        private DateTime changeDate = DateTime.MinValue;
        private string comment = string.Empty;
        private string path = string.Empty;
        private string directory = string.Empty;

        public IProjectableDevice Device
        {
            // Returns the debug device while one is assigned, otherwise the project's own device;
            // the setter only ever writes the own device.
            get { return dbgDevice == null ? device : dbgDevice; }
            protected set { Set(ref device, value, "Device"); }
        }

        public string Company
        {
            get { return company; }
            set { Set(ref company, value, "Company"); }
        }

        public string Author
        {
            get { return author; }
            set { Set(ref author, value, "Author"); }
        }

        public DateTime CreatedDate
        {
            get { return createdDate; }
            protected set { Set(ref createdDate, value, "CreatedDate"); }
        }

        public DateTime ChangeDate
        {
            get { return changeDate; }
            protected set { Set(ref changeDate, value, "ChangeDate"); }
        }

        public string Comment
        {
            get { return comment; }
            set { Set(ref comment, value, "Comment"); }
        }

        public string ProjectFilePath
        {
            get { return path; }
            private set { Set(ref path, value, "ProjectFilePath"); }
        }

        public string ProjectDirectory
        {
            get { return directory; }
            set { Set(ref directory, value, "ProjectDirectory"); }
        }

        public ProjectBaseViewModel()
        {
            Name = "Project";
            // ProjectDirectory is still empty here, so this yields "\project.prj". SaveProject and
            // LoadProject recompute the path once a directory is known.
            ProjectFilePath = ProjectDirectory + "\\" + ProjectFileName + ProjectFileExtension;
            CreatedDate = DateTime.Now;
            ChangeDate = CreatedDate;
            IsExpanded = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Any failure during disposal, including a null device, is swallowed so base
                    // disposal still runs. A debug device is released as well as the own device.
                    dbgDevice?.Dispose();
                    dbgDevice = null;
                    // dbgDevice was cleared just above, so the Device getter now returns the
                    // project's own device.
                    Device.Dispose();
                    Device = null;
                }
                catch
                {
                    // ignored
                }
            }
            base.Dispose(disposing);
        }

        public static void RegisterProjectType(ProjectType type)
        {
            AvailableProjectTypeList.Add(type);
            // Registering per request means every GetInstance with this GUID key builds a new
            // project object. Registering the same type twice adds it to the list twice.
            ShellBootstrapper.Container.RegisterPerRequest(typeof(IProject), type.GUID, type.Type);
        }

        public virtual void Save()
        {
            this.SaveProject();
        }

        public virtual void Load()
        {
            this.LoadProject();
        }

        public virtual bool LoadFromPlc(IConnection connection)
        {
            // Base projects cannot be read from a PLC. LoadFromPlcS relies on subclasses
            // overriding this.
            throw new NotSupportedException();
        }

        public virtual Task<bool> StopDebug(IConnection connection)
        {
            throw new NotSupportedException();
        }

        protected void SaveProject()
        {
            // Generate file name
            ProjectFilePath = ProjectDirectory + "\\" + ProjectFileName + ProjectFileExtension;

            // A skeleton document with an empty Project root is written first. It is then reopened
            // as an XmlDocument so the Properties child can be appended and saved back to the same
            // file.
            XmlTextWriter textWriter = new XmlTextWriter(ProjectFilePath, Encoding.UTF8);
            // starts document
            textWriter.WriteStartDocument();
            // create first node
            textWriter.WriteStartElement("Project");
            textWriter.WriteEndElement();
            textWriter.Close();

            XmlDocument doc = new XmlDocument();
            doc.Load(ProjectFilePath);

            XmlNode propertyNode = doc.CreateElement("Properties");
            doc.DocumentElement.AppendChild(propertyNode);

            XmlNode guidNode = doc.CreateElement("Guid");
            guidNode.InnerText = GUID;
            propertyNode.AppendChild(guidNode);

            XmlNode nameNode = doc.CreateElement("Name");
            nameNode.InnerText = Name;
            propertyNode.AppendChild(nameNode);

            XmlNode companyNode = doc.CreateElement("Company");
            companyNode.InnerText = Company;
            propertyNode.AppendChild(companyNode);

            XmlNode authorNode = doc.CreateElement("Author");
            authorNode.InnerText = Author;
            propertyNode.AppendChild(authorNode);

            XmlNode createdDateNode = doc.CreateElement("CreatedDate");
            // ToBinary keeps the DateTimeKind along with the ticks. LoadProject reverses it with
            // DateTime.FromBinary from the same 64-bit integer text.
            createdDateNode.InnerText = CreatedDate.ToBinary().ToString();
            propertyNode.AppendChild(createdDateNode);

            // Only the change date is refreshed on save; CreatedDate keeps the value set at
            // construction or read from the file.
            ChangeDate = DateTime.Now;
            XmlNode changeDateNode = doc.CreateElement("ChangeDate");
            changeDateNode.InnerText = ChangeDate.ToBinary().ToString();
            propertyNode.AppendChild(changeDateNode);

            XmlNode commentNode = doc.CreateElement("Comment");
            commentNode.InnerText = Comment;
            propertyNode.AppendChild(commentNode);

            doc.Save(ProjectFilePath);
        }

        public static IProject Load(string projectFilePath)
        {
            ThrowIf.Argument.IsNull(projectFilePath, nameof(projectFilePath));

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(projectFilePath);

            // The first node under Project that has any children decides the result. Its Guid text
            // selects the registered type and its Name text is copied over. A missing Guid or Name
            // element makes the lookup throw, and the exception propagates. If no child node has
            // children, null is returned.
            foreach (XmlNode node in doc.GetElementsByTagName("Project")[0].ChildNodes) // Get Project Child Nodes
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    try
                    {
                        IProject proj =
                            ShellBootstrapper.Container.GetInstance<IProject>(node["Guid"].InnerText);

                        proj.Name = node["Name"].InnerText;
                        // The project directory is the folder holding the chosen file. proj.Load
                        // then re-reads the whole Properties section from the fixed file name in
                        // that folder.
                        proj.ProjectDirectory = Path.GetDirectoryName(projectFilePath);

                        proj.Load();
                        return proj;
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            return null;
        }

        public static IProject LoadFromPlcS(IConnection connection)
        {
            ThrowIf.Argument.IsNull(connection, nameof(connection));


            // Temporary folder
            string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                              + @"\Temp\"
                              + System.IO.Path.GetRandomFileName();

            tempPath = tempPath + @"\Configuration";

            System.Diagnostics.Debug.WriteLine($@"Temporary folder: {tempPath}");

            // Создаём временную папку
            Directory.CreateDirectory(tempPath);

            string projectFileName = ProjectFileName + ProjectFileExtension;

            // Fetches the project file from the device's "c:" root over TFTP into the temporary
            // folder. A return value of 0 is taken as success; any other value skips parsing and
            // returns null. IPAddress.Parse throws on a malformed address string.
            if (TftpClient.Download(System.Net.IPAddress.Parse(connection.IPAddress),
                @"c:" + @"\" + projectFileName,
                tempPath + @"\" + projectFileName) == 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(tempPath + @"\" + projectFileName);

                foreach (XmlNode node in doc.GetElementsByTagName("Project")[0].ChildNodes) // Get Project Child Nodes
                {
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        try
                        {
                            IProject proj =
                                ShellBootstrapper.Container.GetInstance<IProject>(node["Guid"].InnerText);

                            proj.Name = node["Name"].InnerText;
                            // The directory becomes the temporary Configuration folder, so a later
                            // Save writes there unless ProjectDirectory is changed.
                            proj.ProjectDirectory = Path.GetDirectoryName(tempPath + @"\" + projectFileName);
                            // A project whose files did not all arrive is not opened.
                            if (!proj.LoadFromPlc(connection))
                                return null;
                            return proj;
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }

            return null;
        }

        protected void LoadProject()
        {
            // Generate file name
            ProjectFilePath = ProjectDirectory + "\\" + ProjectFileName + ProjectFileExtension;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(ProjectFilePath);

            // Only Properties nodes are read; other children of Project, such as sections a
            // subclass adds, are ignored here.
            foreach (XmlNode node in doc.GetElementsByTagName("Project")[0].ChildNodes) // Get Project Child Nodes
            {
                if (node.Name == "Properties")
                {
                    // Each pass assigns the same six values, so a Properties node with at least
                    // one child gives the same result as one pass. A node without children changes
                    // nothing. A missing element or non-numeric date text throws.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        Name         = node["Name"].InnerText;
                        Company      = node["Company"].InnerText;
                        Author       = node["Author"].InnerText;
                        CreatedDate  = DateTime.FromBinary(Convert.ToInt64(node["CreatedDate"].InnerText));
                        ChangeDate   = DateTime.FromBinary(Convert.ToInt64(node["ChangeDate"].InnerText));
                        Comment      = node["Comment"].InnerText;
                    }
                }
            }
        }

        /// <summary>
        /// Helper for subclasses that add their own elements; the element is created but not
        /// appended.
        /// </summary>
        protected XmlNode CreateXmlNode(XmlDocument document, string name, string innerText)
        {
            XmlElement element = document.CreateElement(name);
            element.InnerText = innerText;
            return element;
        }
    }
}
