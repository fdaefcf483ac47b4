using System;
using System.Runtime.InteropServices;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.CPU2.Project.ViewModels;
using Dalmemex.Configurator.Devices.CPU2.ViewModels;
using Dalmemex.Configurator.Project;

namespace Dalmemex.Configurator.Devices.CPU2
{
    /// <summary>
    /// Registers the CPU2 view model with the device factory and as the CPU2 project's device, the
    /// CPU2 project type under its GUID, and CPU2 as a type an online search may find, when the
    /// module is constructed.
    /// </summary>
    class ModuleImpl : IModule
    {
        public ModuleImpl(SimpleContainer container)
        {
            DeviceViewModelFactory.AddSupportedDevice<CPU2ViewModel>(DeviceType.CPU2);
            container.RegisterPerRequest(typeof(IProjectableDevice), DeviceType.CPU2.ToString(), typeof(CPU2ViewModel));

            var guidAttribute = (GuidAttribute)Attribute.GetCustomAttribute(typeof(ProjectViewModel), typeof(GuidAttribute));
            ProjectBaseViewModel.RegisterProjectType(new ProjectType { Name = "БЦП2", GUID = guidAttribute.Value, Type = typeof(ProjectViewModel) });

            OnlineAccessableDevice.Add(DeviceType.CPU2);
            // "Open project from PLC" looks for a SER_WL1.
            OnlineAccessableDevice.Add(DeviceType.SER_WL1);
        }

        public void Initialize() { }
    }
}
