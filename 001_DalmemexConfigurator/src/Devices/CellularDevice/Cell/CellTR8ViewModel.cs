/*
 * Configures an input cell that owns eight TR8 channels and offers an integration-period choice,
 * TIntegr, to the view. Parameter changes from every channel are forwarded to the cell's
 * Ch_ParameterChanged handler, and the cell adds no bytes of its own to the data exchange.
 */
using System.Collections.Generic;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    internal sealed class CellTR8ViewModel : CellBaseViewModel
    {
        /// <summary>
        /// Maps the stored TIntegr byte to its display label. The keys are 0, 1, 2 and 4 with no 3,
        /// so only these four bytes are listed as choices.
        /// </summary>
        private static readonly Dictionary<byte, string> tIntegrCollection = new Dictionary<byte, string>
        {
            {0, "50ГЦ [20мс]"},
            {1, "25ГЦ [40мс]"},
            {2, "12.5ГЦ [80мс]"},
            {4, "6.25ГЦ [160мс]"}
        };

        #region — LocalProperties —
        private byte tIntegr;



        #endregion — LocalProperties —

        #region — IDevice —
        public override CellType CellType => CellType.TR8;
        #endregion — IDevice —

        #region — CellViewInterface —
        public Dictionary<byte, string> TIntegrCollection => tIntegrCollection;

        public byte TIntegr
        {
            get { return tIntegr; }
            set { Set(ref tIntegr, value, nameof(TIntegr)); }
        }

        #endregion — CellViewInterface —

        #region — Constructors —
        public CellTR8ViewModel(byte cellNum, byte firstChannelNum)
            : base(cellNum, firstChannelNum)
        {
            #region ChannelModuleViewInit
            // Builds eight channels numbered consecutively from firstChannelNum, so 16 gives 16 to
            // 23. The byte cast wraps, so 250 gives 250 to 255 and then 0 and 1.
            for (var chNum = (byte)0; chNum < 8; chNum++)
            {
                var vm = new ChannelTR8ViewModel((byte)(chNum + firstChannelNum));
                vm.ParameterChanged += Ch_ParameterChanged;
                ChannelList.Add(vm);
            }
            #endregion
        }
        #endregion — Constructors —

        /// <summary> Плата ввода: в обмен данных ничего не добавляет </summary>
        public override byte[] GetData()
        {
            // Callers must accept null here, because it is not an empty array.
            return null;
        }
    }
}
