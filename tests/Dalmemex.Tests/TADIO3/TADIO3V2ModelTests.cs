using System;
using System.IO;
using System.Runtime.InteropServices;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.TADIO3V2;
using Dalmemex.ZBUS.Device;
using Xunit;

namespace Dalmemex.Tests.TADIO3
{
    /// <summary>
    /// T8 view-model logic of the TADIO3V2 modules (the ZBus calls need a serial port, which Mono cannot open on a pty;
    /// they are tested in Dalmemex.Tests.Serial), and the rules the TADIO3 live data rests on.
    /// </summary>
    public class TADIO3V2ModelTests
    {
        private static dynamic Create(DeviceType type)
        {
            _ = Wiring.Container;
            return DeviceViewModelFactory.Create(type);
        }

        /// <summary>Sets a channel's pending value; returns its byte.</summary>
        private static byte SetPending(object channel)
        {
            switch (channel)
            {
                case ChannelAI3ViewModel ai:
                    ai.SignalTypeNew = MeasuringRange.U0_10;
                    return (byte)MeasuringRange.U0_10;
                case ChannelDIViewModel di:
                    return di.MinimumDurationNew = 7;
                default:
                    return ((ChannelDOViewModel)channel).TimeoutBehaviorNew = 2;
            }
        }

        private static byte Committed(object channel) =>
            channel is ChannelAI3ViewModel ai ? (byte)ai.SignalType
            : channel is ChannelDIViewModel di ? di.MinimumDuration : ((ChannelDOViewModel)channel).TimeoutBehavior;

        // T8 config: the slave record holds the Prm (standard parameters, then [length][0x81][one byte per channel])
        // and the IOCfg [1][module]; a fresh view model reads the channels back from it.
        [Theory]
        [InlineData(DeviceType.TADIO3V2_AI16, 16, ModuleTypes.MODULE_AI16)]
        [InlineData(DeviceType.TADIO3V2_DI32, 32, ModuleTypes.MODULE_DI32)]
        [InlineData(DeviceType.TADIO3V2_DO32, 32, ModuleTypes.MODULE_DO32)]
        public void PrmBlockRoundTrip(DeviceType type, int channels, ushort module)
        {
            var vm = Create(type);
            byte value = SetPending(vm.ComponentList[3]);
            byte[] record = vm.Serialize();

            int prm = Marshal.SizeOf(typeof(ZBusSlaveCfg)), spec = prm + Marshal.SizeOf(typeof(ZBusSlaveStandartParam));
            Assert.Equal((ushort)type, BitConverter.ToUInt16(record, prm));
            Assert.Equal(0x0C, record[prm + 2]);
            Assert.Equal(new byte[] { (byte)(channels + 2), 0x81 }, new ArraySegment<byte>(record, spec, 2));
            Assert.Equal(value, record[spec + 2 + 3]);
            Assert.Equal(new byte[] { 1, (byte)module, (byte)(module >> 8) }, new ArraySegment<byte>(record, spec + 2 + channels, 3));

            var again = Create(type);
            again.Deserialize(record);
            Assert.Equal(value, Committed(again.ComponentList[3]));
        }

        // T8 live data: the input images reach the channels; DO32 packs its outputs and keeps a pending channel.
        [Fact]
        public void SetDataOnImages()
        {
            var ai = Create(DeviceType.TADIO3V2_AI16);
            var image = new byte[64];
            BitConverter.GetBytes(8192f).CopyTo(image, 5 * 4);
            ai.SetData(image);
            Assert.Equal(50f, ai.ComponentList[5].Data);

            var di = Create(DeviceType.TADIO3V2_DI32);
            di.SetData(new byte[] { 0, 4, 0, 0 });
            Assert.Equal(true, di.ComponentList[10].Data);
            Assert.Equal(false, di.ComponentList[9].Data);

            var dout = Create(DeviceType.TADIO3V2_DO32);
            var channel = (ChannelDOViewModel)dout.ComponentList[9];
            channel.ChangeChannelStateCmd();
            dout.SetData(new byte[4]);
            Assert.Equal(true, channel.Data);
            Assert.Equal(new byte[] { 0, 2, 0, 0 }, dout.GetData());
            dout.SetData(new byte[4]);
            Assert.Equal(false, channel.Data);
        }

        // T8 calibration: the handler always hands the wizard a result (a channel not of the module: false, no ZBus call).
        [Fact]
        public void CalibrationHandlerSetsResult()
        {
            var vm = Create(DeviceType.TADIO3V2_AI16);
            var e = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Start0));
            typeof(TADIO3V2AI16ViewModel).GetMethod("ChannelCalibrateOffsetEventHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(vm, new object[] { new ChannelAI3ViewModel(0), e });
            Assert.Equal(false, e.Result);
        }

        // A block shorter than the module's layout is rejected.
        [Theory]
        [InlineData(DeviceType.TADIO3AI16, 38)]
        [InlineData(DeviceType.TADIO3V2_AI16, 60)]
        public void ShortBlockRejected(DeviceType type, int length)
        {
            DeviceBaseViewModel vm = Create(type);
            Assert.Throws<EndOfStreamException>(() => vm.SetData(new byte[length]));
        }

        // The status byte: only the CP Error bit takes an AI16 off line, bit 0 is a DI32 warning;
        // the channel's range turns its percentage into the engineering value.
        [Theory]
        [InlineData(DeviceType.TADIO3AI16, 0x01, (int)DeviceStatus.NoAnswer, MeasuringRange.I4_20, 12f)]
        [InlineData(DeviceType.TADIO3AI16, 0xFE, (int)DeviceStatus.StatusOnline, MeasuringRange.U0_10, 5f)]
        [InlineData(DeviceType.TADIO3DI32, 0x01, DeviceOnlineStatus.Warning, null, 0f)]
        public void StatusAndRangeRules(DeviceType type, byte status, int online, MeasuringRange? range, float value)
        {
            var vm = Create(type);
            var reply = new byte[39];
            reply[0] = status;
            BitConverter.GetBytes((short)8192).CopyTo(reply, 7);
            if (range.HasValue)
                vm.ComponentList[0].SignalType = range.Value;
            vm.SetData(reply);
            Assert.Equal(online, (int)vm.OnlineStatus);
            if (range.HasValue)
                Assert.Equal(value, ((ChannelAI3ViewModel)vm.ComponentList[0]).AbsoluteValue);
        }
    }
}
