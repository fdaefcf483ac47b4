using System.Collections.Generic;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Слот станции со списком индексов.
    /// </summary>
    public class Slot
    {
        /// <summary>
        /// Id
        /// </summary>
        public byte Id;

        /// <summary>
        /// Список индексов в слоте
        /// </summary>
        public List<Index> IndexList;
    }
}
