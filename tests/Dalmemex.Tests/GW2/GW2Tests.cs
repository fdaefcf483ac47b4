using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.GW2;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Standins;
using Xunit;

namespace Dalmemex.Tests.GW2
{
    /// <summary>
    /// The GW2 gateway jobs G1–G8 (and its D4/D5) through the view model the factory makes, against
    /// the GW2 stand-in over UDP on 127.0.0.1 where the job talks to the gateway.
    /// </summary>
    public class GW2Tests : IDisposable
    {
        private const byte Unit = 7;
        private readonly Gw2Standin gw = new Gw2Standin(Unit);
        private readonly RtuUdpServer server;
        private readonly IConnection conn;

        public GW2Tests()
        {
            // Port 0 is passed and the bound port is then read back from server.Port for the
            // connection.
            server = new RtuUdpServer(gw, 0);
            conn = Wiring.Connect(server.Port, Unit);
        }

        public void Dispose()
        {
            conn.Disconnect();
            server.Dispose();
        }

        private static GW2ViewModel NewGateway() => (GW2ViewModel)DeviceViewModelFactory.Create(DeviceType.Gw2);

        /// <summary>
        /// AddNewDeviceCmd appends a DevicePort whose device gets the lowest free address; the last
        /// port is the new one. Each read register is appended and then given its address, so the
        /// registers keep the order they were passed in.
        /// </summary>
        private static ModbusDeviceViewModel AddSlave(GW2ViewModel gw2, string port, params ushort[] readRegs)
        {
            gw2.AddNewDeviceCmd(DeviceType.None);
            DevicePort dp = gw2.DevicePortCollection.Last();
            dp.Port = port;
            var slave = (ModbusDeviceViewModel)dp.Device;
            foreach (ushort r in readRegs)
            {
                slave.AddNewRegisterReadCmd();
                slave.RegisterReadCollection.Last().Address = r;
            }
            return slave;
        }

        /// <summary>A gateway with two slaves on two ports, registers of both kinds and non-default port settings.</summary>
        private static GW2ViewModel SampleGateway()
        {
            GW2ViewModel gw2 = NewGateway();
            gw2.Port2Br = 9600;
            gw2.Port2Timeout = 300;
            gw2.Port2TIdle = 5;
            AddSlave(gw2, "RS485-1", 0x1234, 0x0010);
            // The second slave gets a write register and is marked deactivated, so the sample also
            // covers a slave in the non-default state.
            ModbusDeviceViewModel s2 = AddSlave(gw2, "RS485-2", 0x0300);
            s2.AddNewRegisterWriteCmd();
            s2.RegisterWriteCollection[0].Address = 0x0400;
            s2.DevDeactivated = true;
            return gw2;
        }

        [Fact]
        public void G1_Connect_ReadsInfoAndConfiguration()
        {
            gw.Variant = 3;
            gw.SwVersion = new Version(2, 5, 17);
            gw.SwDate = new DateTime(2021, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            gw.Config = SampleGateway().Serialize();

            GW2ViewModel dev = NewGateway();
            Assert.True(dev.Connect(conn));

            Assert.Equal(DeviceType.GW2, dev.Type);
            Assert.Equal((ushort)3, dev.Variant);
            // Version 2.5.17 is shown with the build number padded to four digits, as "2.5.0017".
            Assert.Equal("2.5.0017", dev.SwVersion);
            Assert.Equal(gw.SwDate, dev.SwDate);
            Assert.Equal((uint)9600, dev.Port2Br);
            Assert.Equal((ushort)300, dev.Port2Timeout);
            Assert.Equal(new[] { "RS485-1", "RS485-2" }, dev.DevicePortCollection.Select(p => p.Port));
            // Slave addresses 1 and 2 come from the order in which the sample added them.
            Assert.Equal(new byte[] { 1, 2 }, dev.DevicePortCollection.Select(p => p.Device.Address));
        }

        [Theory]
        [InlineData("Open", 0x0141, 0x0100)]
        [InlineData("Stop", 0x0141, 0x0200)]
        [InlineData("Close", 0x0141, 0x0300)]
        [InlineData("ZdnPos", 0x0141, 0x1A28)]
        [InlineData("Deactivate", 0x0100, 0x0001)]
        public void G2_ReadData_SendsSlaveCommandAndReadsRegisters(string cmd, int register, int word)
        {
            GW2ViewModel dev = NewGateway();
            ModbusDeviceViewModel slave = AddSlave(dev, "RS485-1", 0x10, 0x11);
            // Preset gateway registers: 0x0101 and 0x0102 hold the values of slave 1's two read
            // registers, which sit at positions 1 and 2 of its 0x01xx block.
            gw.Registers[0x0100] = 0x0001;
            gw.Registers[0x0101] = 11;
            gw.Registers[0x0102] = 22;
            // ZdnPos carries this position value: the expected word 0x1A28 has 0x28, which is 40,
            // in its low byte.
            slave.PosValue = 40;
            if (cmd == "Deactivate")
            {
                slave.DeactivatedNew = true;
            }
            else
            {
                slave.ExecCmd(cmd);
            }

            Assert.True(dev.ReadData());

            // Each command word lands in the register given for its case. After ReadData,
            // ExecCmdType is back at 0 and the register values are copied into the slave.
            Assert.Equal((ushort)word, gw.Registers[(ushort)register]);
            Assert.Equal(0, slave.ExecCmdType);
            Assert.Equal(0, slave.OnlineStatus);
            Assert.Equal(new ushort[] { 11, 22 }, slave.RegisterReadCollection.Select(r => r.Value));
        }

        [Fact]
        public void G2_ReadData_GatewaySilent_GoesOffline()
        {
            GW2ViewModel dev = NewGateway();
            AddSlave(dev, "RS485-1");
            server.Dispose();

            // With the server gone, ReadData fails, the gateway status becomes 2 and CycleTime is
            // set to 999999.
            Assert.False(dev.ReadData());
            Assert.Equal(2, dev.OnlineStatus);
            Assert.Equal(999999, dev.CycleTime);
        }

        [Fact]
        public void G3_PortSettings_WrittenToConfigAndTaskChangeFreesPort()
        {
            GW2ViewModel dev = NewGateway();
            dev.Deserialize(SampleGateway().Serialize());
            Assert.Equal((uint)9600, dev.Port2Br);
            Assert.Equal((ushort)300, dev.Port2Timeout);
            Assert.Equal((ushort)5, dev.Port2TIdle);

            // Switching port 2 off removes RS485-2 from the ports offered. The slave on it now
            // shows the "none" entry instead of its old port.
            dev.Port2Task = ComTaskType.Off;

            Assert.DoesNotContain("RS485-2", dev.AvailablePortList);
            Assert.Equal(new[] { "RS485-1", "Нет" }, dev.DevicePortCollection.Select(p => p.Port));
        }

        [Fact]
        public void G3_ChosenPortTasks_KeptBySaveAndLoad()
        {
            GW2ViewModel source = NewGateway();
            source.Port1Task = ComTaskType.Off;
            source.Port3Task = ComTaskType.renRTU;

            GW2ViewModel dev = NewGateway();
            // The round trip through Serialize and Deserialize must keep port tasks changed from
            // their defaults.
            dev.Deserialize(source.Serialize());

            Assert.Equal(ComTaskType.Off, dev.Port1Task);
            Assert.Equal(ComTaskType.renRTU, dev.Port3Task);
        }

        [Fact]
        public void G4_AddSlave_TakesLowestFreeAddress_SlaveMenuRemovesIt()
        {
            GW2ViewModel dev = NewGateway();
            AddSlave(dev, "RS485-1");
            ModbusDeviceViewModel second = AddSlave(dev, "RS485-1");
            AddSlave(dev, "RS485-1");
            // The slave's own context-menu "delete device" entry removes just that slave, leaving
            // addresses 1 and 3.
            second.ConMenuCmdList.Single(c => c.Header == "Удалить устройство").Command.Execute(null);
            Assert.Equal(new byte[] { 1, 3 }, dev.DevicePortCollection.Select(p => p.Device.Address));

            // The new slave takes the freed address 2 but is appended at the end, so the list
            // reads 1, 3, 2 before the first entry is removed.
            dev.AddNewDeviceCmd(DeviceType.None);
            dev.SelectedDevice = dev.DevicePortCollection[0];
            dev.RemoveSelectedDeviceCmd();
            Assert.Equal(new byte[] { 3, 2 }, dev.DevicePortCollection.Select(p => p.Device.Address));
        }

        [Fact]
        public void G5_Registers_AddressGWFollowsPosition_AndRecordRebuildsThem()
        {
            GW2ViewModel dev = NewGateway();
            ModbusDeviceViewModel slave = AddSlave(dev, "RS485-1", 0x10, 0x11, 0x12);
            // Setting NewAddress on the port renumbers the slave's registers, which take the
            // address as their high byte.
            dev.DevicePortCollection[0].NewAddress = 5;
            slave.AddNewRegisterWriteCmd();
            slave.RemoveRegisterCmd(slave.RegisterReadCollection[0]);
            // After the first read register is removed the rest renumber by position: address 5
            // gives 0x0501 and 0x0502. The first write register is numbered from 0x41, giving
            // 0x0541.
            Assert.Equal(new ushort[] { 0x0501, 0x0502 }, slave.RegisterReadCollection.Select(r => r.AddressGW));
            Assert.Equal((ushort)0x0541, slave.RegisterWriteCollection[0].AddressGW);

            // address 5, port byte, deactivated, one read register 0x1234 (low byte first, as Serialize writes it), no write registers
            byte[] record = { 5, 0, 1, 1, 0x34, 0x12, 0x80 };
            // Deserialize replaces the three read registers and the write register with the
            // record's contents.
            slave.Deserialize(record);

            Assert.True(slave.DevDeactivated);
            Assert.Equal((ushort)0x1234, slave.RegisterReadCollection.Single().Address);
            Assert.Equal((ushort)0x0501, slave.RegisterReadCollection[0].AddressGW);
            Assert.Empty(slave.RegisterWriteCollection);
            Assert.Equal(record, slave.Serialize());
            // Building a slave directly from a record must give the same address and numbering as
            // Deserialize does.
            var loaded = new ModbusDeviceViewModel(dev, record);
            Assert.Equal((byte)5, loaded.Address);
            Assert.Equal((ushort)0x0501, loaded.RegisterReadCollection[0].AddressGW);
        }

        [Fact]
        public void G6_Clone_IsDeepCopyRenumberedByItsAddress()
        {
            GW2ViewModel dev = NewGateway();
            ModbusDeviceViewModel target = AddSlave(dev, "RS485-1", 0x10);

            var clone = (ModbusDeviceViewModel)target.Clone();
            clone.Address = 4;
            clone.RegisterReadCollection[0].Address = 0x20;

            // The clone's registers are numbered by the clone's new address 4, and the target
            // keeps both its register address and its 0x0101 numbering, so the registers are not
            // shared.
            Assert.Equal((ushort)0x0401, clone.RegisterReadCollection[0].AddressGW);
            Assert.Equal((ushort)0x10, target.RegisterReadCollection[0].Address);
            Assert.Equal((ushort)0x0101, target.RegisterReadCollection[0].AddressGW);
        }

        [Fact]
        public void G7_RegisterGroups_AddByTypeAndRemoveSelected()
        {
            GW2ViewModel dev = NewGateway();
            dev.AddNewGroupCmd(RegisterGroupType.ReadHolding);
            dev.AddNewGroupCmd(RegisterGroupType.WriteSingleCoil);
            // Read and write group types produce different view model classes, and each group
            // keeps the type it was added with.
            Assert.IsType<RegisterReadGroupViewModel>(dev.RegisterGroupCollection[0]);
            Assert.IsType<RegisterWriteGroupViewModel>(dev.RegisterGroupCollection[1]);
            Assert.Equal(RegisterGroupType.WriteSingleCoil, dev.RegisterGroupCollection[1].Type);

            dev.SetSelectedItem(dev.RegisterGroupCollection[0]);
            Assert.True(dev.CanRemoveGroupCmd);
            dev.RemoveGroupCmd();
            Assert.Equal(RegisterGroupType.WriteSingleCoil, dev.RegisterGroupCollection.Single().Type);
            // Selecting anything other than a group disables removal.
            dev.SetSelectedItem("not a group");
            Assert.False(dev.CanRemoveGroupCmd);
        }

        [Fact]
        public void G8_SavedFileLoadedAgain_GivesSameGateway_ReplacingSlaves()
        {
            GW2ViewModel source = SampleGateway();
            // The file goes into a subfolder of the temp path, and SaveConfig returns true when it
            // writes there.
            string path = Path.Combine(Path.GetTempPath(), "h14gw2", "gw.cfg");
            Assert.True(source.SaveConfig(path));

            GW2ViewModel loaded = NewGateway();
            loaded.LoadConfig(path);
            // Loading into a gateway that already has slaves replaces them, leaving two slaves and
            // bytes equal to the file, not appended copies.
            source.LoadConfig(path);

            Assert.Equal(File.ReadAllBytes(path), loaded.Serialize());
            Assert.Equal(File.ReadAllBytes(path), source.Serialize());
            Assert.Equal(2, source.DevicePortCollection.Count);
        }

        [Fact]
        public void D5_WrittenConfigReachesGateway_D4_ReadBackGivesSameBytes()
        {
            GW2ViewModel source = SampleGateway();
            byte[] written = source.Serialize();

            Assert.True(source.WriteConfigToDevice(conn));
            Assert.Equal(written, gw.Config);

            GW2ViewModel dev = NewGateway();
            Assert.True(dev.ReadConfigFromDevice(conn));
            // A second read into the same model must still serialize to the written bytes, so
            // reading replaces the slaves and does not add to them.
            Assert.True(dev.ReadConfigFromDevice(conn));
            Assert.Equal(written, dev.Serialize());
        }

        [Theory]
        [InlineData(239)]
        [InlineData(2)]
        public void Rule_SlaveAddress_Is1To238AndUnique(int address)
        {
            GW2ViewModel dev = NewGateway();
            AddSlave(dev, "RS485-1");
            AddSlave(dev, "RS485-1");

            // 239 is above the 1..238 range and 2 is already taken by the second slave; either way
            // the setter throws and the address stays 1.
            Assert.Throws<ArgumentException>(() => dev.DevicePortCollection[0].NewAddress = (byte)address);
            Assert.Equal(1, dev.DevicePortCollection[0].Device.Address);
        }

        [Fact]
        public void Rule_AtMost238Slaves_And63RegistersEach()
        {
            GW2ViewModel dev = NewGateway();
            // Two more adds than the limit: they leave exactly 238 slaves numbered 1..238 and
            // throw nothing.
            for (int i = 0; i < 240; i++)
            {
                dev.AddNewDeviceCmd(DeviceType.None);
            }
            Assert.Equal(Enumerable.Range(1, 238).Select(a => (byte)a), dev.DevicePortCollection.Select(p => p.Device.Address));

            var slave = (ModbusDeviceViewModel)dev.DevicePortCollection[0].Device;
            bool notified = false;
            // The flag records whether the view was notified that CanAddNewRegisterReadCmd
            // changed, which the last add must trigger.
            slave.PropertyChanged += (s, e) => notified |= e.PropertyName == nameof(slave.CanAddNewRegisterReadCmd);
            for (int i = 0; i < 63; i++)
            {
                Assert.True(slave.CanAddNewRegisterReadCmd);
                slave.AddNewRegisterReadCmd();
            }
            Assert.False(slave.CanAddNewRegisterReadCmd);
            Assert.True(notified);
        }

        [Fact]
        public void Rule_ConfigFile_CarriesCrc16OfHeaderAndOfSlaveBlock()
        {
            byte[] file = SampleGateway().Serialize();
            // The gateway header is the first 51 bytes of the file; the slave records follow it.
            const int header = 51;
            byte[] slaves = file.Skip(header).ToArray();

            // A Modbus CRC taken over data that ends in its own CRC yields zero. The header
            // therefore ends with a CRC over its first 49 bytes, which include the slave block's
            // CRC.
            Assert.Equal(new byte[] { 0, 0 }, ModbusUtility.CalculateCrc(file, 0, header));
            // Header bytes 47 and 48 hold the CRC-16 of everything after the header.
            Assert.Equal(ModbusUtility.CalculateCrc(ref slaves), file.Skip(header - 4).Take(2).ToArray());
        }
    }
}
