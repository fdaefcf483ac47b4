/*
 * Communication settings: a gateway Guid, a device address, and a flag for prompting at login.
 */
namespace Dalmemex.Configurator.DeviceObject
{
    using System;
    using Dalmemex.Configurator.Core.Components;
    using Dalmemex.Configurator.Core.Online;

    [ReleasedInterface]
    public interface ICommunicationSettings
    {
        Guid Gateway { get; set; }

        IDeviceAddress Address { get; set; }

        bool PromptAtLogin { get; set; }
    }
}
