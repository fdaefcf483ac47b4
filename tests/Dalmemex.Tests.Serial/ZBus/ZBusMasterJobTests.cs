using Dalmemex.ZBUS.Device;
using Xunit;
using static Dalmemex.Tests.Serial.ZBus.ZBusLine;

namespace Dalmemex.Tests.Serial.ZBus
{
    /// <summary>Jobs Z1-Z7 through ZBusMaster against the stand-in slave on a pty pair. A request that misses
    /// the 25 ms reply window on a busy machine times out, so one-shot requests are repeated until OK.</summary>
    public class ZBusMasterJobTests : IClassFixture<ZBusMasterLine>
    {
        // 1 module out 4 x UInt8; in 10 x Bool (packed: 2 bytes) and 1 x Float (4 bytes) -> outputs 4, inputs 6
        private static readonly byte[] Cfg = { 3, 0x05, 0x83, 0x01, 0x49, 0x08, 0x40 };
        /// <summary>
        /// Z4 expects all 15 bytes back exactly as sent.
        /// </summary>
        private static readonly byte[] Prm = { 0x12, 0x34, 0x08, 0xE8, 0x03, 0x0B, 0, 0, 0, 0, 0, 0, 2, 0x81, 7 };
        /// <summary>
        /// The master and slave are shared by the class, so each job configures again rather than
        /// relying on an earlier test.
        /// </summary>
        private readonly ZBusMaster master;
        private readonly ZBusMasterLine line;

        public ZBusMasterJobTests(ZBusMasterLine line)
        {
            this.line = line;
            master = line.Master;
        }

        [Fact]
        public void Z1_LiveListShowsSlaveWithIdentFromDiag()
        {
            // The fixture constructor has already waited for the slave to appear.
            var slave = master.ActiveSlaveList.Find(x => x.Address == Address);
            Assert.NotNull(slave);
            // DiagByte5 is the high byte: 0x12 << 8 | 0x34 = 0x1234.
            Assert.Equal(Ident, (ushort)(slave.DiagByte5 << 8 | slave.DiagByte6));
            // At least one change from the slave's appearance; other tests in the class may add
            // more.
            Assert.True(line.LiveListChanges >= 1);
        }

        [Fact]
        public void Z2_Z3_OutputsWrittenComeBackThroughInputs()
        {
            Configure(master, Prm, Cfg);
            // Cfg gives 4 output bytes, so 3 are refused.
            Assert.False(master.WriteSlaveOutputs(Address, new byte[] { 1, 2, 3 }));
            Assert.True(master.WriteSlaveOutputs(Address, new byte[] { 1, 2, 3, 4 }));
            byte[] inputs = null;
            Assert.True(WaitFor(() => master.ReadSlaveInputs(Address, out inputs) && inputs[0] == 1));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2 }, inputs);
            Assert.True(master.ReadSlaveOutputs(Address, out var outputs));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, outputs);
        }

        [Fact]
        public void Z4_GetSlavePrmReturnsWhatSetSlavePrmSent()
        {
            // 126 is out of range and throws rather than returning a status.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => master.GetSlavePrm(126, out _));
            Configure(master, Prm, Cfg);
            byte[] prm = null;
            Assert.True(WaitFor(() => master.GetSlavePrm(Address, out prm) == ZBusMasterStatus.OK));
            Assert.Equal(Prm, prm);
        }

        [Fact]
        public void Z5_GetSlaveCfgReturnsWhatSetSlaveCfgSent()
        {
            Configure(master, Prm, Cfg);
            byte[] cfg = null;
            Assert.True(WaitFor(() => master.GetSlaveCfg(Address, out cfg) == ZBusMasterStatus.OK));
            Assert.Equal(Cfg, cfg);
        }

        [Fact]
        public void Z6_ReadSlaveDiagShowsNoFaultsAndIdent()
        {
            Configure(master, Prm, Cfg);
            Assert.True(master.ReadSlaveDiag(Address, out var diag));
            // The last two bytes are the identity, high byte first.
            Assert.Equal(new byte[] { 0, 0x04, 0, 0, 0x12, 0x34 }, diag);
        }

        [Fact]
        public void Z7_SlotServiceReadReturnsWhatWriteStored()
        {
            byte[] data = null;
            Assert.True(WaitFor(() => master.SlotServiceWrite(Address, 1, 18, new byte[] { 0x34, 0x12 }) == ZBusMasterStatus.OK));
            Assert.True(WaitFor(() => master.SlotServiceRead(Address, 1, 18, 2, out data) == ZBusMasterStatus.OK));
            Assert.Equal(new byte[] { 0x34, 0x12 }, data);
        }
    }
}
