using System.Collections.Generic;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Описывает один элемент списка активных станций.
    /// </summary>
    internal class GAPLItem
    {
        /// <summary>
        /// Состояние станции
        /// </summary>
        public GAPState StationState { get; set; }
        /// <summary>
        /// The FCB
        /// </summary>
        public bool FCB { get; set; }
        /// <summary>
        /// The FCV
        /// </summary>
        public bool FCV { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public GAPLItem()
        {
        }
    };

    /// <summary>
    /// Класс GAPL представляет GAP-список - список адресов
    /// станций с которыми ведёт работу Master.
    /// </summary>
    internal class GAPL
    {
        /// <summary>
        /// Количество элементов
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// Адрес Тестируемой станции
        /// </summary>
        public int TS { get; }

        /// <summary>
        /// Адрес следующей станции
        /// </summary>
        public int NS { get; }
        /// <summary>
        /// LastTested = TS
        /// </summary>
        public int LastTested { get; }

        /// <summary>
        /// Список элементов
        /// </summary>
        public List<GAPLItem> Items { get; } = new List<GAPLItem>(128);

        /// <summary>
        /// Конструктор с параметрами.
        /// </summary>
        public GAPL(int length, int ts)
        {
            // This reassignment replaces the list made by the property initializer. The
            // constructor is the only place that fills it.
            Items = new List<GAPLItem>(128);
            // There is always one slot per 7-bit address, 0..127. Callers index with da & 0x7F, or
            // with a raw da that is expected to be below 128.
            for (int i = 0; i < 128; i++)
            {
                Items.Add(new GAPLItem());
            }
            // Length is stored, but the slot count stays fixed at 128 whatever its value.
            Length = length;
            TS = ts;
            NS = -1;
            // Clear sets every slot to Unused with FCB true and FCV false. As a result, the first
            // FCBToggle of a station sends FCB set and then flips it to false.
            Clear();
            // This copies TS as it was at construction, so a later change to ZBus.TS does not
            // update it.
            LastTested = TS;
        }

        /// <summary>
        /// Очистка результатов тестирования
        /// </summary>
        public void Clear()
        {
            foreach (GAPLItem item in Items)
            {
                item.StationState = GAPState.Unused;
                item.FCV = false;
                item.FCB = true;
            }
        }

        /// <summary>
        /// Выполняет инверсию бита FCB
        /// </summary>
        /// <param name="address">Адрес станции</param>
        public void FCBToggle(byte address)
        {
            // The first exchange with a station turns FCV on permanently. From then on the station
            // is expected to check FCB alternation.
            if (Items[address].FCV == false)
            {
                Items[address].FCV = true;
            }
            // The FCB bit alternates on every new request. A retry must not call this method, or
            // the station will treat the repeat as a new frame.
            Items[address].FCB = !Items[address].FCB;
        }
    }
}
