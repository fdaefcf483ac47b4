/*
 * Relay modules offered by the CP master. A shared base fixes the device type and name at
 * construction, writes a module config consisting solely of the offline header, and on reading
 * takes the device type back from that header. Each of the four sealed subclasses only passes its
 * own device type.
 */
using System.Runtime.InteropServices;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.CP
{
    /// <summary>
    /// A relay module (family 60) that the CP master offers. Its module config in cpdevconf.dat is
    /// the offline header alone, and it has no cells of its own.
    /// </summary>
    internal abstract class CPRelayModuleViewModel : CPSlaveViewModel
    {
        protected CPRelayModuleViewModel(DeviceType deviceType)
        {
            // The type must be set before Name, which is derived from it on the next line.
            type = deviceType;
            Name = DeviceTypeHelper.ToString(type);
        }

        public override byte CellsAmount => 0;

        public override byte[] Serialize()
        {
            USOOffline_CfgHdr header = GetUSOOffline_CfgHdr();
            // Size is the header's own marshalled size, so the stated length covers nothing after
            // the header.
            header.Size = (ushort)Marshal.SizeOf(typeof(USOOffline_CfgHdr));
            return header.GetBytes();
        }

        public override void Deserialize(byte[] data)
        {
            ThrowIf.Argument.IsNull(data, "data");

            USOOffline_CfgHdr header = data.FromBytes<USOOffline_CfgHdr>();
            // Type is the high byte and ExType the low byte, e.g. 0x12 and 0x34 give 0x1234; Name
            // keeps its constructor value.
            type = (DeviceType)(header.Type << 8 | header.ExType);
        }
    }

    /// <summary>
    /// Parameterless, so each subclass can be created without arguments; it only fixes its device
    /// type.
    /// </summary>
    internal sealed class O4DO08R1ViewModel : CPRelayModuleViewModel
    {
        public O4DO08R1ViewModel() : base(DeviceType.kDeviceTypeO4DO08R1) { }
    }

    internal sealed class O6DO12R1ViewModel : CPRelayModuleViewModel
    {
        public O6DO12R1ViewModel() : base(DeviceType.kDeviceTypeO6DO12R1) { }
    }

    internal sealed class R24A8ViewModel : CPRelayModuleViewModel
    {
        public R24A8ViewModel() : base(DeviceType.kDeviceTypeR24A8) { }
    }

    internal sealed class R28A8ViewModel : CPRelayModuleViewModel
    {
        public R28A8ViewModel() : base(DeviceType.kDeviceTypeR28A8) { }
    }
}
