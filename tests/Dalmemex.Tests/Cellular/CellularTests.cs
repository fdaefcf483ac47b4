using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Devices.CellularDevice.Cell;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.TADIO3;
using Dalmemex.Configurator.Workspace.ViewModels;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.Cellular
{
    /// <summary>
    /// The cellular TADIO3 module (TADIO3RCViewModel and its cells) over RTU-over-UDP to the module stand-in.
    /// The calibration wizards' windows, NextPage and MessageBoxes are WPF (NextPage does not compile under
    /// Mono): the wizards' steps are run by their private step methods in NextPage's order.
    /// </summary>
    public class CellularTests : IDisposable
    {
        private const byte Addr = 7;
        /// <summary>
        /// A cell's first byte is its type and the rest are its settings, read back in W1. DI5
        /// channel i's minimum duration is byte 1 + i, and AO4 channel 1's range is byte 3.
        /// </summary>
        private static readonly byte[] AI4 = { 0x11, 2, (byte)MeasuringRange.AI_4_20mA, 0 };
        private static readonly byte[] DI5 = { 0x21, 1, 2, 3, 4 };
        private static readonly byte[] DO6 = { 0x41, 0, 1, 2, 3 };
        private static readonly byte[] FI3 = { 0x31, 1, 2 };
        private static readonly byte[] AO4 = { 0x81, (byte)MeasuringRange.m0_5, 0, (byte)MeasuringRange.m4_20, 0 };
        /// <summary>
        /// The word Block writes after the count for each cell, keyed on the type byte. Any other
        /// byte, free cells included, gets 0x4000.
        /// </summary>
        private static readonly Dictionary<byte, ushort> Descriptors = new Dictionary<byte, ushort>
            { { 0x11, 0x4003 }, { 0x21, 0x4301 }, { 0x41, 0x8301 }, { 0x31, 0x4304 }, { 0x81, 0x8103 } };

        private readonly Clp2ModuleStandin module = new Clp2ModuleStandin(DeviceType.TADIO3, Addr);
        private readonly RtuUdpServer server;
        private readonly IConnection conn;
        private readonly TADIO3RCViewModel rc;
        private readonly WorkspaceViewModel shell = (WorkspaceViewModel)Wiring.Container.GetInstance<IWorkspace>();

        public CellularTests()
        {
            // Port 0 lets the server take a free UDP port, which is read back through server.Port.
            server = new RtuUdpServer(module, 0);
            conn = Wiring.Connect(server.Port, Addr);
            rc = (TADIO3RCViewModel)DeviceViewModelFactory.Create(DeviceType.TADIO3);
        }

        public void Dispose()
        {
            conn.Disconnect();
            server.Dispose();
            // The workspace comes from the shared container, so the device set by Connect is
            // cleared for the next test.
            shell.Device = null;
        }

        /// <summary>An RC config block: header, table offset, the cells (free ones after), count 8, descriptors.</summary>
        private static byte[] Block(params byte[][] cells)
        {
            // Pads with one-byte free cells to exactly 8. More than 8 cells makes the repeat count
            // negative and throws.
            cells = cells.Concat(Enumerable.Repeat(new byte[] { 0 }, 8 - cells.Length)).ToArray();
            var b = new List<byte> { 0x01, 0x78, 0x0C, 50, 0, 11, 0, 0, 0, 0, 0, 0 };
            // With 12 header bytes and this 2-byte word, the first cell starts at index 14. For
            // W1's five cells (22 bytes) plus three free ones, the word is 2 + 25 = 27.
            b.AddRange(BitConverter.GetBytes((ushort)(2 + cells.Sum(c => c.Length))));
            cells.ToList().ForEach(c => b.AddRange(c));
            b.Add(8);
            cells.ToList().ForEach(c => b.AddRange(BitConverter.GetBytes(Descriptors.TryGetValue(c[0], out var d) ? d : (ushort)0x4000)));
            return b.ToArray();
        }

        private void Connect(byte[] block)
        {
            // Connect reads the layout from module.Config, so Config is set first.
            module.Config = block;
            Assert.True(rc.Connect(conn));
            shell.Device = rc;
        }

        /// <summary>
        /// The hop through object is needed because T has no constraint that allows a direct cast.
        /// </summary>
        private T Channel<T>(int cell, int ch) => (T)(object)((CellBaseViewModel)rc.ComponentList[cell]).ChannelList[ch];

        /// <summary>
        /// Runs a private parameterless wizard step. A misspelt name makes GetMethod return null
        /// and the call throw.
        /// </summary>
        private static bool Step(object channel, string method) =>
            (bool)channel.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(channel, null);

        /// <summary>
        /// The steps are listed in the order NextPage runs the pages.
        /// </summary>
        private static readonly string[] WizardSteps =
            { "StartCalibration0", "FinishCalibration0", "StartCalibration100", "FinishCalibration100", "CalibrationStop" };

        [Fact]
        public void W1_LayoutReadFromAndWrittenToTheModule()
        {
            byte[] block = Block(AI4, DI5, DO6, FI3, AO4);
            Connect(block);

            Assert.Equal(new[] { "CellAI4ViewModel", "CellDI5ViewModel", "CellDO6ViewModel", "CellFI3ViewModel", "CellAO4ViewModel", "CellEmptyViewModel" },
                rc.ComponentList.Take(6).Select(c => c.GetType().Name));
            Assert.Equal(3, Channel<ChannelDIViewModel>(1, 2).MinimumDuration);
            Assert.Equal(MeasuringRange.m4_20, Channel<ChannelAOViewModel>(4, 1).SignalType);

            // Blanking the module first means the equality below proves the write sent the whole
            // layout.
            module.Config = Block();
            Assert.True(rc.WriteConfigToDevice(conn));
            Assert.Equal(block, module.Config);
            Assert.True(rc.ReadConfigFromDevice(conn));
            Assert.Equal(8, rc.Modules.Count);
        }

        [Fact]
        public void W2_ChangedCellTypeIsReadBackAndJoined()
        {
            Connect(Block(AI4, DI5, DO6, FI3, AO4));
            rc.SelectedItem = rc.ComponentList[5];
            rc.NewCellType = CellType.AI4;

            // ChangeCellType() below its MessageBox: the new type to the module, then the re-read.
            conn.PutCellConfig(conn.ModbusAddress, 5, 0, new[] { (byte)rc.NewCellType });
            Assert.True(rc.ReadConfigFromDevice(conn));

            var cell = Assert.IsType<CellAI4ViewModel>(rc.ComponentList[5]);
            Assert.Contains(cell.ChannelList[0], rc.Calibratables.Cast<object>());
            cell.FilterTypeNew = 6;
            cell.ChangeCmd("FilterTypeNew");
            // Cell 5 starts at 14 + 22, after the five cells' 22 bytes. The edit wrote its filter
            // byte next to the new type byte.
            Assert.Equal(new byte[] { 0x11, 6 }, module.Config.Skip(14 + 22).Take(2));
        }

        [Fact]
        public void W3_CellAndChannelEditsAreWrittenToTheModule()
        {
            Connect(Block(AI4, DI5, DO6, FI3, AO4));
            var ai4 = (CellAI4ViewModel)rc.ComponentList[0];
            ai4.FilterTypeNew = 5;
            ai4.ChangeCmd("FilterTypeNew");
            var di = Channel<ChannelDIViewModel>(1, 3);
            di.MinimumDurationNew = 9;
            di.ChangeCmd("MinimumDurationNew");

            // Config[15] is AI4's byte after its type at 14. DI5 starts at 18, so channel 3's
            // minimum duration is at 19 + 3 = 22.
            Assert.Equal(5, module.Config[15]);
            Assert.Equal(9, module.Config[22]);
            Assert.Equal(9, Channel<ChannelDIViewModel>(1, 3).MinimumDuration);
        }

        [Fact]
        public void W4_LiveValuesOutputsAndCounterReset()
        {
            Connect(Block(AI4, DI5, DO6, FI3, AO4));
            // 8192 counts read as 50 (8192 / 163.84).
            module.CellInputs[0] = BitConverter.GetBytes((short)8192);
            // Bits 0 and 2 are set, so DI channels 0 and 2 read true.
            module.CellInputs[1] = new byte[] { 0x05 };
            module.CellInputs[3] = BitConverter.GetBytes(1234);
            Channel<ChannelDOViewModel>(2, 1).ChangeChannelStateCmd();
            var ao = Channel<ChannelAOViewModel>(4, 0);
            ao.NewData = 50;
            ao.SetNewValueCmd();

            Assert.True(rc.ReadData());
            Assert.Equal(50f, (float)Channel<ChannelAI4ViewModel>(0, 0).Data, 3);
            Assert.Equal(new object[] { true, false, true, false }, ((CellBaseViewModel)rc.ComponentList[1]).ChannelList.Select(c => c.Data));
            Assert.Equal(1234, Channel<ChannelFI3ViewModel>(3, 0).Data);
            // 0x02 is DO channel 1's bit. 50 % is 8192 = 0x2000, written little-endian as 00 20
            // for AO channel 0, and channel 1 stays 0.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x20, 0x00, 0x00 }, module.Outputs);

            Channel<ChannelFI3ViewModel>(3, 0).ResetDataCmd();
            Assert.Equal(new byte[] { 3, 0, 0 }, module.ChannelConfigs.Last());
            Assert.True(rc.ReadData());
            Assert.Equal(0, Channel<ChannelFI3ViewModel>(3, 0).Data);

            module.RefuseNext = 4;   // a refused channel config reads false
            // ChannelPutConfig is private, so it is reached by reflection.
            Assert.False((bool)typeof(TADIO3RCViewModel).GetMethod("ChannelPutConfig", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(rc, new object[] { Channel<ChannelFI3ViewModel>(3, 0), new byte[] { 0 } }));
        }

        // AO4 output values are percentages both ways (163.84 counts per %), signed Int16 on the wire.
        [Fact]
        public void AO4ValuesReadBackAsWritten()
        {
            var ao4 = new CellAO4ViewModel(0, 0, true);
            byte[] raw = BitConverter.GetBytes((short)8192).Concat(BitConverter.GetBytes((short)-8192)).ToArray();
            ao4.SetData(raw);
            Assert.Equal(new object[] { 50f, -50f }, ao4.ChannelList.Select(c => c.Data));
            // GetData must give back the raw bytes, so the percent conversion has to round trip
            // for ±8192.
            Assert.Equal(raw, ao4.GetData());
        }

        [Fact]
        public void W5_AI4WizardCalibratesTheChannel()
        {
            // DI5's five bytes come first, so the AI4 channel's range byte is Config[14 + 5 + 2].
            Connect(Block(DI5, AI4));
            var ch = Channel<ChannelAI4ViewModel>(1, 0);
            ch.SignalType = ch.CalibRangeCollection[0];   // as StartCalibration does before its dialog

            // StartCalibration0 writes the calibration range into the module's config before any
            // calibration command.
            Assert.True(Step(ch, WizardSteps[0]));
            Assert.Equal((byte)MeasuringRange.AI_0_20mA, module.Config[14 + 5 + 2]);
            Assert.All(WizardSteps.Skip(1).Take(3), step => Assert.True(Step(ch, step)));
            // The four steps send two commands, both to cell 1, channel 0.
            Assert.Equal(new[] { new byte[] { 1, 0, 0 }, new byte[] { 1, 0, 1 } }, module.Calibrations);

            ch.SignalType = MeasuringRange.AI_4_20mA;        // the dialog closed
            // CalibrationStop restores the range the channel holds now and sends no calibration
            // command.
            Assert.True(Step(ch, WizardSteps[4]));
            Assert.Equal((byte)MeasuringRange.AI_4_20mA, module.Config[14 + 5 + 2]);
            Assert.Equal(2, module.Calibrations.Count);
        }

        [Fact]
        public void W6_AOWizardSendsStepsAndMeasuredValues()
        {
            Connect(Block(AO4));
            var ch = Channel<ChannelAOViewModel>(0, 1);

            Assert.True(Step(ch, WizardSteps[0]));
            // A measured value goes out as a float ten times larger: 20 as 200f, 100 as 1000f.
            ch.RecValue = 20;
            Assert.True(Step(ch, WizardSteps[1]));
            ch.RecValue = 100;
            Assert.All(WizardSteps.Skip(2), step => Assert.True(Step(ch, step)));

            byte[] F(float v) => BitConverter.GetBytes(v);
            // The step byte does not follow wizard order: Start0 sends 0, Finish0 2, Start100 1,
            // Finish100 3 and Stop 4.
            Assert.Equal(new[]
            {
                new byte[] { 0, 1, 0 }, new byte[] { 0, 1, 2 }.Concat(F(200f)).ToArray(), new byte[] { 0, 1, 1 },
                new byte[] { 0, 1, 3 }.Concat(F(1000f)).ToArray(), new byte[] { 0, 1, 4 }
            }, module.Calibrations);
        }

        // A cell byte W1's layout lacks builds its cell (an undefined byte a free one), and live data runs with it.
        [Theory]
        [InlineData(new byte[] { 0x14 }, "CellAI3ViewModel")]
        [InlineData(new byte[] { 0x7E }, "CellEmptyViewModel")]
        public void CellByte_BuildsItsCell(byte[] cell, string expected)
        {
            // Placing DI5 after the tested cell shows the parse found where that cell ends.
            Connect(Block(cell, DI5));

            Assert.Equal(expected, rc.ComponentList[0].GetType().Name);
            Assert.IsType<CellDI5ViewModel>(rc.ComponentList[1]);
            Assert.True(rc.ReadData());
        }

        // The AI3 wizard sends each step as [cell, channel, step, 0, 0]; a step the module refuses reads false.
        [Fact]
        public void AI3Calibration_StepsSentAndRefusalReported()
        {
            Connect(Block(new byte[] { 0x14 }));
            var ch = Channel<ChannelAI3ViewModel>(0, 1);
            Assert.All(WizardSteps.Take(4), step => Assert.True(Step(ch, step)));
            // These are the same step codes as the AO wizard, given in wizard order.
            Assert.Equal(new byte[] { 0, 2, 1, 3 }, module.Calibrations.Select(c => c[2]));
            Assert.All(module.Calibrations, c => Assert.Equal(new byte[] { 0, 1 }, c.Take(2)));

            module.RefuseNext = 4;
            // The refusal applies to one request only, so the repeated step succeeds.
            Assert.False(Step(ch, "CalibrationStop"));
            Assert.True(Step(ch, "CalibrationStop"));
        }

        // A refused AI4 step (a calibration command or the config write of Start0) reads false.
        [Theory]
        [InlineData("FinishCalibration0")]
        [InlineData("StartCalibration0")]
        public void AI4Calibration_RefusedStepIsFalse(string step)
        {
            Connect(Block(AI4));
            module.RefuseNext = 4;
            Assert.False(Step(Channel<ChannelAI4ViewModel>(0, 0), step));
        }
    }
}
