using Dalmemex.ZBUS;
using Dalmemex.ZBUS.Device;
using Xunit;
using static Dalmemex.Tests.Serial.ZBus.ZBusLine;

namespace Dalmemex.Tests.Serial.ZBus
{
    /// <summary>Losing the slave, closing the master and its port twice (Z8), a fresh master's parameters and a bad port name; each
    /// test opens its own master and slave.</summary>
    public class ZBusLineLossTests : IClassFixture<ZBusLine>
    {
        /// <summary>
        /// The fixture holds only the pty pair; each test starts and ends its own slave and master.
        /// </summary>
        private readonly ZBusLine line;

        public ZBusLineLossTests(ZBusLine line) => this.line = line;

        [Fact]
        public void NoAnswer_SlaveLeavesDataExchangeAndTheActiveListAndReturns()
        {
            // Not in a using, since the slave is disposed and replaced during the test; the
            // replacement is disposed at the end.
            var slave = line.StartSlave();
            using (var master = line.OpenMaster())
            {
                Assert.True(WaitFor(() => master.ActiveSlaveList.Exists(x => x.Address == Address)));
                Configure(master, new byte[] { 1 }, new byte[] { 1, 0x05, 0x40 });
                var zbS = master.SlaveLiveList[Address];

                slave.Dispose();
                Assert.True(WaitFor(() => (zbS.DiagByte1 & DiagByte1Bits.StationNonExistent) != 0));
                Assert.NotEqual(ZBusSlaveState.DataExchange, zbS.State);
                Assert.True(WaitFor(() => !master.ActiveSlaveList.Contains(zbS), 30000)); // the probe reaches it once a sweep

                slave = line.StartSlave();
                Assert.True(WaitFor(() => zbS.State == ZBusSlaveState.DataExchange));
                Assert.Contains(zbS, master.ActiveSlaveList);
            }
            slave.Dispose();
        }

        [Fact]
        public void Z8_DisposeFreesThePortForANewMaster()
        {
            using (line.StartSlave())
            {
                var first = line.OpenMaster();
                Assert.True(WaitFor(() => first.ActiveSlaveList.Exists(x => x.Address == Address)));
                // One handle while the master is open, none once it is disposed.
                Assert.Equal(1, OpenHandles(line.MasterPort));
                first.Dispose();
                Assert.Equal(0, OpenHandles(line.MasterPort));
                // A transport opened directly must survive a second Dispose and still leave no
                // handle.
                var transport = new ZBUS.Transport.ZBusTransportSerial(ResetPty(line.MasterPort), Baud);
                transport.Dispose();
                transport.Dispose();
                Assert.Equal(0, OpenHandles(line.MasterPort));
                using (var second = line.OpenMaster())
                    Assert.True(WaitFor(() => second.ActiveSlaveList.Exists(x => x.Address == Address)));
            }
        }

        [Fact]
        public void FoundSlaveAnswersGetSlavePrmWithTheStandardBlock()
        {
            using (line.StartSlave())
            using (var master = line.OpenMaster())
            {
                byte[] prm = null;
                // Retried until OK; the block starts with the identity 0x1234, low byte first.
                Assert.True(WaitFor(() => master.GetSlavePrm(Address, out prm) == ZBusMasterStatus.OK));
                Assert.Equal(new byte[] { 0x34, 0x12, 0x08, 0xE8, 0x03, 0x0B, 0, 0, 0, 0, 0, 0 }, prm);
            }
        }

        /// <summary>
        /// Both empty and null names must surface as ZBusException.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public void NoPortNameIsAZBusException(string port) => Assert.Throws<ZBusException>(() => new ZBusMaster(port, Baud));
    }
}
