using System;
using System.Linq;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ComTask;
using Dalmemex.Configurator.Devices.Common.CP;
using Xunit;
using static Dalmemex.Tests.CPU2.CPU2JobTests;

namespace Dalmemex.Tests.CPU2
{
    /// <summary>CPU2 online (D4, D5, D8) against the CPU2 stand-in over UDP and TFTP on 127.0.0.1.</summary>
    public class CPU2OnlineTests
    {
        [Fact]
        public void D4_ReadConfigFromDevice_ReplacesWhatWasReadOnConnect()
        {
            using (var plc = Standin(NewCpu2()))
            {
                var conn = Wiring.Connect(plc);
                var cpu = NewCpu2();
                Assert.True(cpu.Connect(conn));
                var other = NewCpu2();
                var task = (ComTaskAsyncIOViewModel)AddTask(other, ComTaskType.AsyncIO);
                task.ComPortA = Port(task, "COM6");
                other.EthPortCollection[0].IpAddress = System.Net.IPAddress.Parse("10.4.4.4");
                // Replaced after Connect, so ReadConfigFromDevice must fetch it again.
                plc.Files[@"c:\config.dat"] = other.Serialize();

                Assert.True(cpu.ReadConfigFromDevice(conn));

                // The read replaces the configuration rather than merging it: one AsyncIO task,
                // and the same bytes.
                Assert.Equal(ComTaskType.AsyncIO, cpu.ComTaskCollection.Single().Type);
                Assert.Equal(plc.Files[@"c:\config.dat"], cpu.Serialize());
            }
        }

        [Fact]
        public void D5_ConfigWritten_ReachesDeviceAndReadsBackTheSame()
        {
            var cpu = NewCpu2();
            cpu.Sntp1AddrStr = "10.0.0.7";
            cpu.UseRedund = true;
            using (var plc = new Dalmemex.Standins.Cpu2Standin(DeviceType.CPU2, 0, 0))
            {
                var conn = Wiring.Connect(plc);

                Assert.True(cpu.WriteConfigToDevice(conn));

                Assert.Equal(cpu.Serialize(), plc.Files[@"c:\config.dat"]);
                Assert.Equal(cpu.GetCPDevicesCfg(), plc.Files[@"c:\cpdevconf.dat"]);
                // Writing the configuration reboots the device once.
                Assert.Equal(1, plc.RebootCount);
                var back = NewCpu2();
                Assert.True(back.ReadConfigFromDevice(conn));
                Assert.Equal(plc.Files[@"c:\config.dat"], back.Serialize());
            }
        }

        [Fact]
        public void D8_ForcedValuesReachDevice_ReadValuesShowOnPoints()
        {
            using (var plc = Standin(NewCpu2()))
            {
                var cpu = NewCpu2();
                Assert.True(cpu.Connect(Wiring.Connect(plc)));
                // 60 Int32 points take two read batches.
                plc.Points = Enumerable.Range(0, 60).Select(i => BitConverter.GetBytes(i * 10)).ToList();
                for (uint id = 1; id <= 60; id++)
                    cpu.DataPointList.Add(new DataPointCPU2(id, DataTypes.kDataTypeInt32, 0));
                // Forcing point 3 and the last 30 points takes two force batches.
                foreach (var point in cpu.DataPointList.Skip(30).Concat(new[] { cpu.DataPointList[3] }))
                {
                    point.Force = true;
                    point.ForceValue = 777;
                }

                // One ReadData both sends the forced values and reads the points back.
                Assert.True(cpu.ReadData());

                Assert.Equal(777, BitConverter.ToInt32(plc.Points[3], 0));
                Assert.Equal(777, BitConverter.ToInt32(plc.Points[59], 0));
                Assert.Equal(31, plc.ForcedPoints.Count);
                Assert.True(cpu.DataPointList[3].IsForced);
                Assert.Equal(777, cpu.DataPointList[3].ResultValue);
                Assert.Equal(290, cpu.DataPointList[29].ResultValue);
                Assert.Equal(777, cpu.DataPointList[59].ResultValue);

                // Clearing Force takes effect on the next ReadData, which releases the point on
                // the device.
                cpu.DataPointList[3].Force = false;
                Assert.True(cpu.ReadData());
                Assert.DoesNotContain(3, plc.ForcedPoints);
                Assert.False(cpu.DataPointList[3].IsForced);
            }
        }

        [Fact]
        public void D8_Int16PointReadBackAsForced_IsNotForcedAgain()
        {
            // Makes sure the container is set up before the point is created.
            _ = Wiring.Container;
            // An Int16 point cannot hold 1.5; reading back the value that went out must not count
            // as a new force value, while 2 does.
            var point = new DataPointCPU2(1, DataTypes.kDataTypeInt16, 0) { ForceValue = 1.5f };
            point.SetData(point.GetForceValue());
            Assert.False(point.ForceValueChanged());
            point.ForceValue = 2f;
            Assert.True(point.ForceValueChanged());
        }

        [Fact]
        public void D8_DeviceStopsAnswering_GoesOffline()
        {
            var plc = Standin(NewCpu2());
            var cpu = NewCpu2();
            Assert.True(cpu.Connect(Wiring.Connect(plc)));
            plc.Dispose();

            // The next poll fails and the CPU is marked offline.
            Assert.False(cpu.ReadData());
            Assert.Equal((int)Enums.OnlineStatusValue.Offline, cpu.OnlineStatus);
        }
    }
}
