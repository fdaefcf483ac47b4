/*
 * Describes a cell of type AI2 with a single input channel. It offers three update-rate choices
 * for display and adds no bytes to the outgoing data. The constructor creates the channel, numbers
 * it from firstChannelNum and wires its change event to the base class handler
 * Ch_ParameterChanged.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Common.Wpf;
using System.ComponentModel.DataAnnotations;


namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    sealed class CellAI2ViewModel : CellAIBaseViewModel
    {
        /// <summary>
        /// Byte values used as keys in FilterTypeCollection; Avg is 129 here, while the AI3 cell
        /// uses 2 for the same choice.
        /// </summary>
        enum CellAI2UpdateRate : byte
        {
            None = 0,
            Direct = 1,
            Avg = 129,
        }

        public override CellType CellType
        {
            get { return CellType.AI2; }
        }

        public override Dictionary<byte, string> FilterTypeCollection
        {
            get
            {
                // A new dictionary is built on each read, so a caller that changes it does not
                // affect later reads.
                return new Dictionary<byte, string>()
                {
                    { (byte)CellAI2UpdateRate.None, "Нет" },
                    { (byte)CellAI2UpdateRate.Direct, "По запросу" },
                    { (byte)CellAI2UpdateRate.Avg, "Среднее" }
                };
            }
        }

        public CellAI2ViewModel(byte cellNum, byte firstChannelNum)
            : base(cellNum, firstChannelNum)
        {
            Name = string.Format("AI2", CellNum);

            // The loop runs once, so the only channel gets the number firstChannelNum itself.
            for (byte ch = 0; ch < 1; ch++)
            {
                ChannelAI2ViewModel newChannel = new ChannelAI2ViewModel((byte)(ch + firstChannelNum));
                newChannel.ParameterChanged += new EventHandler(Ch_ParameterChanged);
                ChannelList.Add(newChannel);
            }
        }

        /// <summary> Плата ввода: в обмен данных ничего не добавляет </summary>
        public override byte[] GetData()
        {
            return null;
        }
    }
}
