using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.CPU2.ViewModels;
using Dalmemex.Configurator.Project;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.Shell
{
    /// <summary>
    /// Shell jobs S1-S7, S10, S13 and debugging D6/D7 through the shell, the project classes and the
    /// CPU2 project on a temp folder, with the CPU2 stand-in on 127.0.0.1.
    /// </summary>
    public class ProjectJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder; the
        /// "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "h10-" + Guid.NewGuid().ToString("N"));
        private readonly WorkspaceViewModel shell = (WorkspaceViewModel)Wiring.Container.GetInstance<IWorkspace>();

        public void Dispose()
        {
            // The check is needed because tests that never create a project leave no folder, and
            // deleting a missing directory would throw.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>S1 as CreateNewProjectCmd runs it: the dialog's CreateProject, then Save.</summary>
        private IProject NewProject(uint sntpPort)
        {
            // The dialog is given the folder directly, so nothing is shown to the user.
            var vm = new NewProjectViewModel { ProjectDirectory = dir };
            vm.CreateProject();
            ((CPU2ViewModel)vm.Project.Device).Sntp1Port = sntpPort;
            // The port is set before Save so the saved files carry this test's marker value, which
            // the later asserts compare against.
            vm.Project.Save();
            return vm.Project;
        }

        [Fact]
        public void NewProject_SavedOpenedAndClosed()
        {
            IProject saved = NewProject(1234);

            // S4: project.prj lists the files of the folder with their CRC32, the list Debug compares.
            var doc = new XmlDocument();
            doc.Load(saved.ProjectFilePath);
            // ToDictionary throws if two File elements share a Name, and the CRC attribute is
            // parsed as an unsigned decimal.
            var listed = doc.SelectNodes("/Project/ProjectFiles/File").Cast<XmlElement>()
                .ToDictionary(x => x.GetAttribute("Name"), x => uint.Parse(x.GetAttribute("CRC")));
            foreach (string name in new[] { "config.dat", "cpdevconf.dat" })
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(saved.ProjectDirectory, name));
                // The CRC is seeded with uint.MaxValue and runs over the whole file; it must equal
                // the value recorded when the project was saved.
                Assert.Equal(Crc32.crc32(uint.MaxValue, ref bytes, 0, bytes.Length), listed[name]);
            }

            // S2: the file opens with the same configuration.
            IProject opened = ProjectBaseViewModel.Load(saved.ProjectFilePath);
            Assert.Equal(saved.Name, opened.Name);
            Assert.Equal(1234u, ((CPU2ViewModel)opened.Device).Sntp1Port);

            // S5: closing releases project and device (SetDesignMode, which sets them, shows a MessageBox).
            typeof(WorkspaceViewModel).GetProperty("Project").SetValue(shell, opened);
            shell.Mode = ConfiguratorMode.Design;
            shell.CloseProjectCmd();
            Assert.Equal(ConfiguratorMode.StartPage, shell.Mode);
            Assert.Null(shell.Project);
            Assert.Null(opened.Device);
            // saved and opened are separate instances, so the first one is disposed here.
            saved.Dispose();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Load_WithoutConfigFileOrFolder_Throws(bool folder)
        {
            IProject saved = NewProject(1);
            // With config.dat gone, loading the project file must fail with exactly
            // FileNotFoundException, because Assert.Throws does not accept derived types.
            File.Delete(Path.Combine(saved.ProjectDirectory, "config.dat"));
            if (folder)
                Assert.Throws<IOException>(() => saved.Device.LoadConfig(saved.ProjectDirectory + "\\missing"));
            else
                Assert.Throws<FileNotFoundException>(() => ProjectBaseViewModel.Load(saved.ProjectFilePath));
            saved.Dispose();
        }

        [Fact]
        public void ProjectWrittenToPlc_OpensFromIt()
        {
            IProject saved = NewProject(4321);
            using (var plc = new Cpu2Standin(DeviceType.SER_WL1, 0, 0))
            {
                // The dialog's open command on the device its search lists (SER_WL1 at 253).
                var dlg = new OpenProjectFromPLCViewModel(shell.Connection) { IPAddress = "127.0.0.1", UdpPort = (ushort)plc.UdpPort };
                dlg.SelectedAccessibleDevice = new OnlineAccessableDevice(DeviceType.SER_WL1, 253, false);
                Assert.True(dlg.OpenProjectFromPLCCmd());
                dlg.Dispose();
                IConnection conn = shell.Connection;
                TftpClient.Port = plc.TftpPort;
                Assert.True(saved.Device.WriteConfigToDevice(saved.ProjectDirectory));

                IProject opened = ProjectBaseViewModel.LoadFromPlcS(conn);
                Assert.Equal(saved.Name, opened.Name);
                Assert.Equal(4321u, ((CPU2ViewModel)opened.Device).Sntp1Port);
                opened.Dispose();

                // A file the project lists but the PLC lacks: the project is not opened.
                lock (plc.Files) plc.Files.Remove(@"c:\config.dat");
                // Removing a file the project lists makes LoadFromPlcS return null instead of
                // throwing.
                Assert.Null(ProjectBaseViewModel.LoadFromPlcS(conn));
            }
            saved.Dispose();
        }

        /// <summary>
        /// D6/D7 below ProjectViewModel.Debug/StopDebug, whose task bodies touch Application.Current (no run under
        /// Mono): the debug device Debug resolves does not connect to a PLC without the project, connects and
        /// polls once the project was written as Debug writes it, and is released as StopDebug releases it.
        /// </summary>
        [Fact]
        public void DebugDevice_ConnectsAfterProjectWritten()
        {
            IProject project = NewProject(555);
            using (var plc = new Cpu2Standin(DeviceType.CPU2, 0, 0))
            {
                IConnection conn = Wiring.Connect(plc);
                // The container is keyed by the device type's name, and this resolves a new
                // device, not project.Device.
                var dbg = Wiring.Container.GetInstance<IProjectableDevice>(project.Device.Type.ToString());
                // Before anything is written, the PLC holds no project, so Connect fails.
                Assert.False(dbg.Connect(conn));

                Assert.True(project.Device.WriteConfigToDevice(project.ProjectDirectory));
                Assert.Equal(File.ReadAllBytes(project.ProjectFilePath), plc.Files[@"c:\project.prj"]);
                // One write causes exactly one reboot.
                Assert.Equal(1, plc.RebootCount);
                Assert.True(dbg.Connect(conn));
                // dbg is a fresh instance, so 555 can only have come from the PLC.
                Assert.Equal(555u, ((CPU2ViewModel)dbg).Sntp1Port);
                Assert.True(dbg.ReadData());
                dbg.Disconnect();
                dbg.Dispose();
            }
            project.Dispose();
        }

        [Fact]
        public void Build_WritesCpu2ConfigurationFiles()
        {
            IProject project = NewProject(7);
            string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
            Directory.CreateDirectory(temp);
            // The folders are listed first, so the one Build adds can be found by difference.
            string[] before = Directory.GetDirectories(temp);

            shell.Device = project.Device;
            Assert.True(shell.CanBuild);
            shell.Build();
            shell.Device = null;

            // Single throws if Build added no folder containing config.dat, or more than one.
            string built = Directory.GetDirectories(temp).Except(before).Single(d => File.Exists(Path.Combine(d, "config.dat")));
            Assert.True(File.Exists(Path.Combine(built, "cpdevconf.dat")));
            Directory.Delete(built, true);
            project.Dispose();
        }

        [Fact]
        public void AdvancedMode_RaisesEvent_AndEveryModeChangeResetsIt()
        {
            var seen = new List<bool>();
            var changed = new List<string>();
            // The handler is kept in a variable so it can be removed again at the end.
            AdvancedModeChangedEventHandler handler = (s, e) => seen.Add(e.Mode);
            shell.AdvancedModeChangedEvent += handler;
            shell.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            shell.Mode = ConfiguratorMode.OnlineAccess;
            Assert.True(shell.CanShowAdvancedModeOn);
            shell.AdvancedMode = true;
            // Leaving OnlineAccess resets AdvancedMode, which raises the event a second time,
            // giving true then false.
            shell.Mode = ConfiguratorMode.StartPage;

            shell.AdvancedModeChangedEvent -= handler;
            Assert.Equal(new[] { true, false }, seen);
            // Assert.Subset checks that every listed name is in the set of raised names.
            Assert.Subset(new HashSet<string>(changed), new HashSet<string> { "CanShowAdvancedModeOn", "CanBuild", "CanSaveProjectCmd", "CanCloseProjectCmd",
                "CanStartDebugging", "CanUploadConfigFromDeviceCmd", "CanDownloadConfigToDeviceCmd" });
        }

        [Fact]
        public async Task DownloadConfig_AWriteThatThrowsEndsAsAFailure()
        {
            shell.Mode = ConfiguratorMode.OnlineAccess;
            // A TADIO3V2 module writes over the ZBus master, which this link has not.
            shell.Device = DeviceViewModelFactory.Create(DeviceType.TADIO3V2_AI16);
            // The TADIO3V2 write throws on this link; the command must turn that into false and
            // clear IsWaiting.
            bool written = await shell.DownloadConfigToDeviceCmd();
            shell.Device = null;
            shell.Mode = ConfiguratorMode.StartPage;
            Assert.False(written);
            Assert.False(shell.IsWaiting);
        }

        [Fact]
        public void PanelToggles_ArePersisted()
        {
            bool log = shell.WorkspaceInfo.LogPanelVisibility;
            shell.ChangeLogPanelVisibility();
            Dalmemex.Configurator.Properties.Workspace.Default.Reload();
            // Reload rereads the stored settings, so a new WorkspaceInfo shows what was persisted,
            // not the in-memory value.
            bool persisted = new WorkspaceInfo().LogPanelVisibility;
            // Toggling back before the assert restores the user setting whether or not the assert
            // passes.
            shell.ChangeLogPanelVisibility();
            Assert.Equal(!log, persisted);
        }
    }
}
