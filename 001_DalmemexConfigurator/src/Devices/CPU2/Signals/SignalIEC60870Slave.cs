using System;
using Dalmemex.Common;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.CPU2.Links;
using Dalmemex.Configurator.Devices.CPU2.ViewModels;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    /// <summary>
    /// Data Type, typeid must be unique
    /// </summary>
    class IEC60870DataTypeListItem : BindableBase
    {
        #region brushes

        /// <summary>
        /// Brush colours are ARGB hex strings used as list-item backgrounds; the default is green.
        /// </summary>
        public const string RedBrush = "#FFD0D0";
        public const string GreenBrush = "#B1EDB1";
        public const string YellowBrush = "#FFFFD0";

        #endregion

        public IEC60870DataTypeListItem(string name)
        {
            this.Name = name;
        }


        private string _brush = GreenBrush;
        /// <summary>
        /// Brush (color) of the background of a list item.
        /// </summary>
        public string Brush
        {
            get
            {
                return this._brush;
            }
            set
            {
                // Raises PropertyChanged only when the value actually changes, which avoids
                // redundant UI refreshes.
                if (value != this._brush)
                {
                    this._brush = value;
                    this.OnPropertyChanged("Brush");
                }
            }
        }

        /// <summary>
        /// Name of the data type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type identifier for this data type.
        /// </summary>
        public byte TypeId { get; set; }

        /// <summary>
        /// True if fast data transmit is supported.
        /// </summary>
        public bool FastTransmitSupported { get; set; }

        /// <summary>
        /// True if command support.
        /// </summary>
        public bool CommandSupported { get; set; }
    }

    /// <summary>
    /// Signal option backed by the SpontaneousTransmission flag of SignalOptionFlag.
    /// </summary>
    interface ISpontaneousTransmission
    {
        bool SpontaneousTransmission { get; set; }
    }

    /// <summary>
    /// Signal option backed by the BackgroundCycle flag; BackgroundCycleValue holds the cycle
    /// setting that goes with it.
    /// </summary>
    interface IBackgroundCycle
    {
        bool BackgroundCycle { get; set; }
        ushort BackgroundCycleValue { get; set; }
    }

    /// <summary>
    /// Signal option backed by the TransmitWithTimestamp flag of SignalOptionFlag.
    /// </summary>
    interface ITransmitWithTimestamp
    {
        bool TransmitWithTimestamp { get; set; }
    }
}
