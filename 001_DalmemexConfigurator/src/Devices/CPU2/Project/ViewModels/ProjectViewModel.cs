/*
 * Project view model for a CPU2 controller: it ties one device to a project folder, saves and
 * loads that folder, and runs debug sessions on the controller. Save records a CRC for each file
 * in the folder, both in the project file and in fileCrcDict. Debug downloads the controller's
 * project file over TFTP and compares its list with fileCrcDict to decide whether to write the
 * configuration to the controller first. A separate debug device then connects and replaces the
 * project's device in the explorer tree, and StopDebug undoes that swap and releases the debug
 * device.
 */
namespace Dalmemex.Configurator.Devices.CPU2.Project.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Xml;

    using NLog;

    using Dalmemex.Common;
    using Dalmemex.Configurator.Common;
    using Dalmemex.Configurator.Contracts;
    using Dalmemex.Configurator.Devices.Common;
    using Dalmemex.Configurator.Project;
    using Dalmemex.Configurator.Workspace;

    /// <summary>
    /// The constructor reads this GUID back by reflection and GUID returns it, so changing it
    /// changes the value the project reports.
    /// </summary>
    [Guid("E0865A4D-AD38-4688-A6BD-A407171BAA54")]
    internal sealed class ProjectViewModel : ProjectBaseViewModel
    {
        private const string ProjectFileName = "project.prj";

        private Logger logger;

        private readonly string guid;

        public override string GUID
        {
            get
            {
                return this.guid;
            }
        }

        /// <summary>
        /// Filled only by Save and keyed by bare file name. Debug compares against it, so before
        /// any Save in this instance it is empty and every file the controller lists counts as
        /// changed.
        /// </summary>
        private Dictionary<string, uint> fileCrcDict = new Dictionary<string, uint>();

        public ProjectViewModel()
        {
            var guidAttribute = (GuidAttribute)Attribute.GetCustomAttribute(typeof(ProjectViewModel), typeof(GuidAttribute));
            this.guid = guidAttribute.Value;

            this.logger = shell.Logger;

            // The device is resolved from the container by the name of the CPU2 enum value. It
            // appears in the explorer tree only if it also implements IExplorerFolder.
            this.Device = Caliburn.Micro.ContainerExtensions.GetInstance<IProjectableDevice>(Core.ShellBootstrapper.Container, DeviceType.CPU2.ToString());

            if (this.Device != null && this.Device is IExplorerFolder)
            {
                this.ChildItems.Add(this.Device as IExplorerFolder);
            }
        }

        private void GenerateDevices(XmlDocument document)
        {
            var devicesNode = document.CreateElement("Devices");
            document.DocumentElement.AppendChild(devicesNode);

            var deviceNode = this.Device.SerializeXml(document);
            devicesNode.AppendChild(deviceNode);
        }

        #region Serialization

        /// <summary>
        /// Order matters: the device writes its files first, then the base class writes the project
        /// file, and only then are checksums taken, so the CRCs match what was just saved. A device
        /// that fails to write its files fails the save.
        /// </summary>
        public override void Save()
        {
            if (!this.Device.SaveConfig(this.ProjectDirectory))
            {
                throw new IOException("Не удалось сохранить проект");
            }

            base.Save();

            // Rebuilt from scratch on each save so that entries for files removed from the folder
            // do not linger.
            this.fileCrcDict.Clear();

            XmlDocument projectDocument = new XmlDocument();
            projectDocument.Load(this.ProjectFilePath);

            var projectFilesNode = projectDocument.CreateElement("ProjectFiles");
            projectDocument.DocumentElement.AppendChild(projectFilesNode);

            // Only files directly in the folder are listed, not subfolders. The project file
            // itself is dropped because it is rewritten below and cannot hold its own checksum.
            List<string> files = new List<string>(Directory.GetFiles(this.ProjectDirectory));

            files.Remove(this.ProjectDirectory + "\\" + ProjectFileName);

            foreach (var file in files)
            {
                // Each file's CRC starts at UInt32.MaxValue and is fed one read of up to 1024
                // bytes at a time. Passing count means a short final read hashes only the bytes
                // actually read.
                uint fileCrc = UInt32.MaxValue;

                using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    byte[] buffer = new byte[1024];
                    while (fileStream.Length != fileStream.Position)
                    {
                        var count = fileStream.Read(buffer, 0, buffer.Length);
                        fileCrc = Crc32.crc32(fileCrc, ref buffer, 0, count);
                    }
                }

                var fileName = Path.GetFileName(file);

                this.fileCrcDict.Add(fileName, fileCrc);

                var fileNode = projectDocument.CreateElement("File");
                projectFilesNode.AppendChild(fileNode);

                var fileNodeNameAttr = projectDocument.CreateAttribute("Name");
                fileNode.Attributes.Append(fileNodeNameAttr);
                fileNodeNameAttr.Value = fileName;

                var fileNodeCrcAttr = projectDocument.CreateAttribute("CRC");
                fileNode.Attributes.Append(fileNodeCrcAttr);
                // Stored as a decimal string, which Debug parses back with Convert.ToUInt32.
                fileNodeCrcAttr.Value = fileCrc.ToString();
            }

            projectDocument.Save(this.ProjectFilePath);

            this.logger.Info("Проект сохранён");
        }

        public override void Load()
        {
            base.Load();

            try
            {
                // The device configuration is loaded from ProjectDirectory only after base.Load
                // returns, and any exception from either call reaches the caller.
                this.Device.LoadConfig(this.ProjectDirectory);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The project file is already in ProjectDirectory (LoadFromPlcS): the files it lists are
        /// downloaded next to it by TFTP, and the folder is then loaded as Load does.
        /// </summary>
        public override bool LoadFromPlc(IConnection connection)
        {
            ThrowIf.Argument.IsNull(connection, "connection");

            var xmlDocument = new XmlDocument();
            // With no resolver set, external resources referenced by the downloaded project file
            // are not fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(this.ProjectDirectory + "\\" + ProjectFileName);

            foreach (XmlNode fileNode in xmlDocument.DocumentElement.SelectNodes("/Project/ProjectFiles/File"))
            {
                var name = fileNode.Attributes["Name"].InnerText;
                // Each listed file is fetched from the controller's c: root into the project
                // folder. A nonzero TFTP result stops at that file and returns false without
                // loading, and files already fetched stay in place.
                if (TftpClient.Download(IPAddress.Parse(connection.IPAddress), "c:\\" + name, this.ProjectDirectory + "\\" + name) != 0)
                {
                    return false;
                }
            }

            this.Load();
            return true;
        }

        #endregion

        public override Task<bool> Debug(IConnection connection)
        {
            ThrowIf.Argument.IsNull(connection, "connection");

            // The whole check, upload and connect sequence runs on a pool thread, and a thrown
            // exception surfaces as a faulted task.
            return Task<bool>.Factory.StartNew(() =>
            {
                bool needToDownloadConfiguration = false;
                var plcIpAddress = connection.IPAddress;

                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var subFolder = @"\Temp\" + Path.GetRandomFileName();
                var rootFolder = localAppDataPath + subFolder;

                rootFolder += @"\Configuration";

                Directory.CreateDirectory(rootFolder);

                if (TftpClient.Download(IPAddress.Parse(plcIpAddress), "c:\\" + ProjectFileName, rootFolder + "\\" + ProjectFileName) == 0)
                {
                    var xmlDocument = new XmlDocument();

                    try
                    {
                        xmlDocument.Load(rootFolder + "\\" + ProjectFileName);

                        var projectFilesNodeList = xmlDocument.DocumentElement.SelectNodes("/Project/ProjectFiles");
                        if (projectFilesNodeList.Count != 0)
                        {
                            int listedFiles = 0;
                            foreach (XmlNode projectFilesNode in projectFilesNodeList)
                            {
                                if (projectFilesNode.Name != "ProjectFiles")
                                {
                                    continue;
                                }

                                foreach (XmlNode fileNode in projectFilesNode.ChildNodes)
                                {
                                    if (fileNode.Name == "File")
                                    {
                                        listedFiles++;
                                        var name = fileNode.Attributes["Name"].InnerText;
                                        var crc = Convert.ToUInt32(fileNode.Attributes["CRC"].InnerText);

                                        // A file listed on the controller but absent locally, or
                                        // with a different CRC, forces an upload; the break only
                                        // leaves the inner file loop. A local file the controller
                                        // does not list forces it too (count below).
                                        if (!this.fileCrcDict.ContainsKey(name))
                                        {
                                            needToDownloadConfiguration = true;
                                            break;
                                        }

                                        if (this.fileCrcDict[name] != crc)
                                        {
                                            needToDownloadConfiguration = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Example: a.cfg and b.cfg were saved locally, and the controller
                            // lists only a.cfg with an equal CRC. listedFiles is 1 against a count
                            // of 2, so the configuration is uploaded.
                            if (listedFiles != this.fileCrcDict.Count)
                            {
                                needToDownloadConfiguration = true;
                            }
                        }
                        else
                        {
                            // An empty file list, a malformed project file (via the catch) or a
                            // failed download (via the outer else) all lead to uploading the
                            // configuration.
                            needToDownloadConfiguration = true;
                        }
                    }
                    catch (Exception)
                    {
                        needToDownloadConfiguration = true;
                    }
                }
                else
                {
                    needToDownloadConfiguration = true;
                }

                Directory.Delete(rootFolder, true);

                if (needToDownloadConfiguration)
                {
                    // Uploads from the local project folder, not the temporary copy, so the
                    // controller receives the saved project files.
                    this.Device.WriteConfigToDevice(this.ProjectDirectory);
                }

                // A fresh instance resolved by the device's type name is used for the debug
                // session instead of the project's own device.
                this.dbgDevice = Caliburn.Micro.ContainerExtensions.GetInstance<IProjectableDevice>(Core.ShellBootstrapper.Container, this.Device.Type.ToString());

                const int TimeConnectionDelaySeconds = 15;

                Exception exception = null;
                var dtStart = DateTime.UtcNow;
                var connectionDelay = TimeSpan.FromSeconds(TimeConnectionDelaySeconds);
                bool connected = false;
                // Connect is retried back to back, with no pause, until it succeeds or 15 seconds
                // have passed since dtStart.
                while (DateTime.UtcNow - dtStart < connectionDelay)
                {
                    if (this.dbgDevice.Connect(connection))
                    {
                        connected = true;
                        break;
                    }
                }

                if (!connected)
                {
                    exception = new DeviceNotAvailableException("Устройство недоступно");
                }

                // On failure, the debug device is disposed and the field cleared before throwing,
                // so a later StopDebug finds no session and returns true at once.
                if (exception != null)
                {
                    this.dbgDevice.Dispose();
                    this.dbgDevice = null;
                    throw exception;
                }

                // ChildItems is changed on the UI dispatcher. The project's device entry is
                // replaced by the debug device at the same position, and nothing is swapped if
                // that entry is not found.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var index = this.ChildItems.IndexOf(this.device as IExplorerFolder);
                    if (index != -1)
                    {
                        this.ChildItems[index] = this.dbgDevice as IExplorerFolder;
                    }
                }));

                return true;
            });
        }

        public override Task<bool> StopDebug(IConnection connection)
        {
            ThrowIf.Argument.IsNull(connection, "connection");

            return Task<bool>.Factory.StartNew(() =>
            {
                // With no active debug session there is nothing to undo, and this also covers a
                // Debug call that failed to connect.
                if (this.dbgDevice == null)
                {
                    return true;
                }

                // The debug device is swapped out of the tree before it is disconnected and
                // disposed, so the tree never holds a disposed device.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var index = this.ChildItems.IndexOf(this.dbgDevice as IExplorerFolder);
                    if (index != -1)
                    {
                        this.ChildItems[index] = this.device as IExplorerFolder;
                    }
                }));

                this.dbgDevice.Disconnect();

                this.dbgDevice.Dispose();
                this.dbgDevice = null;

                return true;
            });
        }
    }
}
