/*
 * Checks two CPU2 link behaviours through their view models. First, an ISaGRAF signal table built
 * from two registers is read back into fresh registers with the same register address and data
 * types. Second, a data point keeps its selected tag after a tag list update only when the new
 * list holds a tag of the same name and type. Each test touches Wiring.Container first so the
 * program's container exists before any view model is built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.PlcApplication;
using Dalmemex.Configurator.Devices.CPU2.Links;
using Xunit;

namespace Dalmemex.Tests.CPU2
{
    /// <summary>P9 (ISaGRAF link signal table) and P10 (PLC application tags) below their view models.</summary>
    public class CPU2LinkTests
    {
        /// <summary>
        /// Gives a coil register and a float register one signal each from the link; the round trip
        /// calls it twice so the table is read into registers that never saw the edited values.
        /// </summary>
        static RegisterViewModel[] Registers(ILink link)
        {
            var regs = new[] { new RegisterViewModel(10, (byte)PropertyType.Coil) { DataPointIdx = 1 }, new RegisterViewModel(11, (byte)PropertyType.Float) { DataPointIdx = 2 } };
            foreach (var r in regs)
                r.AddSignal(link);
            return regs;
        }

        [Fact]
        public void P9_IsagrafSignalTable_RoundTrips()
        {
            _ = Wiring.Container;
            var link = new LinkIsagrafViewModel();
            var regs = Registers(link);
            var signal = (IIsagrafSignal)regs[1].SignalList.Single();
            // Only the float register's signal is edited; the coil's keeps its default, which must
            // read back as Boolean.
            signal.RegisterAddress = 0x2005;
            signal.IsaDataType = IsagrafDataType.Real;
            var table = link.GetBytesFromConfig(regs.Cast<IDataPoint>().ToList());

            var back = Registers(link);
            Assert.True(link.SetConfigFromBytes(table, back.Cast<IDataPoint>().ToList()));

            var read = (IIsagrafSignal)back[1].SignalList.Single();
            Assert.Equal(0x2005, read.RegisterAddress);
            Assert.Equal(IsagrafDataType.Real, read.IsaDataType);
            Assert.Equal(IsagrafDataType.Boolean, ((IIsagrafSignal)back[0].SignalList.Single()).IsaDataType);
        }

        [Fact]
        public void P9_RegisterOfUnknownType_GetsNoSignal()
        {
            _ = Wiring.Container;
            var reg = new RegisterViewModel(1, 9);
            // Type 9 makes AddSignal throw, and the register must be left with no signal at all.
            Assert.Throws<ArgumentException>(() => reg.AddSignal(new LinkIsagrafViewModel()));
            Assert.Empty(reg.SignalList);
        }

        // PlcApplicationViewModel (the appli.tst parse) holds a CollectionViewSource and does not load under Mono;
        // what its tag list update rests on is tested: a data point keeps its tag while the new list has one of that name and type, else drops it.
        [Theory]
        [InlineData(0x1003, "PUMP", true)]
        [InlineData(0x2003, "PUMP", false)]
        [InlineData(0x1003, "FAN", false)]
        public void P10_TagListUpdate_KeepsTheSelectedTagByNameAndType(int address, string name, bool kept)
        {
            _ = Wiring.Container;
            // The held tag is 0x1001 PUMP; the kept case 0x1003 PUMP differs in its address, so
            // the address alone does not decide.
            var point = new DataPointMy("p", DataAreaType.Input_Write, 0u, 0) { SelectedTag = new IsaVariable(0x1001, "PUMP") };
            var tag = new IsaVariable((ushort)address, name);
            bool listNotified = false;
            point.PropertyChanged += (s, e) => listNotified |= e.PropertyName == nameof(point.TagList);

            // Wait blocks until the handler finishes so the asserts see its result.
            point.HandleAsync(new OnPlcAppTagListUpdatedMessage(new ObservableCollection<IsaVariable> { tag }), default).Wait();

            Assert.Equal(kept ? tag : null, point.SelectedTag);
            // TagList must be announced whether the tag was kept or dropped.
            Assert.True(listNotified);
        }
    }
}
