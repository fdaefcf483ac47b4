/*
 * Describes a cell of type AI3 with four input channels and the same three update-rate labels as
 * AI2, but with Avg keyed by 2 instead of 129. The constructor creates the channels with
 * consecutive numbers and routes each one's change event to the base handler. GetData returns
 * null, so the cell adds no payload of its own.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using System.ComponentModel.DataAnnotations;
using Dalmemex.Common.Wpf;


namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    sealed class CellAI3ViewModel : CellAIBaseViewModel
    {
        enum CellAI3UpdateRate : byte
        {
            None = 0,
            Direct = 1,
            Avg = 2,
        }
        static readonly Dictionary<byte, string> filterTypeCollection = new Dictionary<byte, string>()
        {
            { (byte)CellAI3UpdateRate.None, "Нет" },
            { (byte)CellAI3UpdateRate.Direct, "По запросу" },
            { (byte)CellAI3UpdateRate.Avg, "Среднее" }
        }; 
        public override CellType CellType
        {
            get { return CellType.AI3; }
        }

        public override Dictionary<byte, string> FilterTypeCollection
        {
            get
            {
                // A fresh dictionary is returned on every read, built from the enum values, so
                // changes made by one caller do not reach the next.
                return new Dictionary<byte, string>()
                {
                    { (byte)CellAI3UpdateRate.None, "Нет" },
                    { (byte)CellAI3UpdateRate.Direct, "По запросу" },
                    { (byte)CellAI3UpdateRate.Avg, "Среднее" }
                };
            }
        }

        public CellAI3ViewModel(byte cellNum, byte firstChannelNum)
            : base(cellNum, firstChannelNum)
        {
            Name = string.Format("AI3", CellNum);

            // Channel numbers run from firstChannelNum to firstChannelNum + 3; for example,
            // firstChannelNum 8 gives channels 8, 9, 10 and 11.
            for (byte ch = 0; ch < 4; ch++)
            {
                ChannelAI3ViewModel newChannel = new ChannelAI3ViewModel((byte)(ch + firstChannelNum));
                // Subscribing each channel lets the base class Ch_ParameterChanged handler react
                // when any one of the four channels reports a parameter change.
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
