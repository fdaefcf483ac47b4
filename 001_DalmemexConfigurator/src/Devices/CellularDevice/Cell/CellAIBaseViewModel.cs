using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using System.Collections.Generic;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Базовая плата аналогового ввода </summary>
    internal abstract class CellAIBaseViewModel : CellBaseViewModel
    {
        /// <summary> Фильтр </summary>
        private byte filterType;
        /// <summary> Новый фильтр </summary>
        private byte filterTypeNew;

        /// <summary> Тип фильтра </summary>
        public byte FilterType
        {
            get { return filterType; }
            set
            {
                // Changing the applied filter also resets the pending selection, so a value loaded
                // from the device replaces any unsaved choice. Set returns false when the value is
                // unchanged, and then no reset happens.
                if (Set(ref filterType, value))
                    FilterTypeNew = filterType;
            }
        }

        /// <summary> Выбранный тип фильтра </summary>
        public byte FilterTypeNew
        {
            get { return filterTypeNew; }            
            set { Set(ref filterTypeNew, value); }
        }

        /// <summary> Коллекция фильтров </summary>
        public abstract Dictionary<byte, string> FilterTypeCollection { get; }

        /// <summary> Базовая плата аналогового ввода, конструктор </summary>
        protected CellAIBaseViewModel(byte cellNum, byte firstChannelNum) :
            base(cellNum, firstChannelNum)
        {

        }

        public virtual void ChangeCmd(string parameter)
        {
            // Only a change to FilterTypeNew commits the selection and raises ParameterChanged.
            // Any other parameter name is ignored.
            if (parameter == "FilterTypeNew")
            {
                FilterType = FilterTypeNew;
                OnParameterChanged(null);
            }
        }
    }
}
