using Dalmemex.Common;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Индекс слота.
    /// </summary>
    public class Index
    {
        /// <summary>
        /// Id
        /// </summary>
        public byte Id;

        /// <summary>
        /// Data
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Access
        /// </summary>
        public IndexAccess Access;

        /// <summary>
        /// DataType
        /// </summary>
        public ZBusDataType DataType;

        /// <summary>
        /// ASCII символы в байтовом массиве в слоте
        /// на одном индексе может быть 3 символа
        /// </summary>
        public byte[] Params;
    }
}
