using Dalmemex.ZBUS.Helpers;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Описывает структура кадра ZBus.
    /// </summary>
    internal class ZBusFrame
    {
        /// <summary>
        /// Фрейм данных
        /// </summary>
        public byte[] Data { get; } = new byte[VarDef.kZBMaxSizeOfDU];

        /// <summary>
        /// LE - Длина кадра без DEL, LE, LEr и CS. 4..249.
        /// </summary>
        public byte LE { get; set; }
        /// <summary>
        /// LEr - Эхо длины кадра (LE). 4..249.
        /// </summary>
        public byte LEr { get; set; }
        /// <summary>
        /// DA - Адрес получателя.
        /// </summary>
        public byte DA { get; set; }
        /// <summary>
        /// FC - Контрольный байт.
        /// </summary>
        public byte FC { get; set; }
        /// <summary>
        /// Команда
        /// </summary>
        public VarDef.ZBusCommand CMD { get; set; }
        /// <summary>
        /// FCS - Расчетная контрольная сумма. Сумма по модулю 256 полей DA+FC+[CMD]+Data.
        /// </summary>
        public byte FCS { get; set; }
        /// <summary>
        /// ED - Признак конца кадра (0x16).
        /// </summary>
        public byte ED { get; set; }
        /// <summary>
        /// Длина фрейма
        /// </summary>
        public int DataLength { get; set; }
        /// <summary>
        /// Если не произошло ошибок при парсинге данных, то выставляется в true.
        /// </summary>
        public bool Valid { get; set; }

        #region Dalmemex dependent
        /// <summary>
        /// Для разбора короткого кадра квитирования.
        /// </summary>
        public VarDef.ZBusACK ACK { get; set; }
        /// <summary>
        /// Тип устройства ответившей станции.
        /// </summary>
        public VarDef.ZBusStationStatus StnType { get; set; }
        /// <summary>
        /// Тип ответного кадра.
        /// </summary>
        public ZBusFrameType FrameType { get; set; }
        #endregion
        
        /// <summary>
        /// Заполняет переменные length delimiter при сканировании кадра.
        /// </summary>
        public static int FindFrame(ref byte[] data, ref int length)
        {
            // The return value is the delimiter byte as an int, or -1. length is written only on
            // success.
            if (data == null) { throw new System.ArgumentNullException("data"); }
            if (data.Length == 0) { return -1; }

            if ((data[0] != (byte)VarDef.ZBusDelimiter.SD1) && (data[0] != (byte)VarDef.ZBusDelimiter.SD2) && (data[0] != (byte)VarDef.ZBusDelimiter.SC))
            {
                return -1;
            }
            // A short frame is recognised by its fixed 5-byte layout ending in ED. No checksum is
            // verified.
            if ((data[0] == (byte)VarDef.ZBusDelimiter.SD1) && (data.Length >= 5) && (data[4] == (byte)VarDef.ZBusDelimiter.ED))
            {
                length = 5;
                return (int)VarDef.ZBusDelimiter.SD1;
            }
            if ((data[0] == (byte)VarDef.ZBusDelimiter.SD2) && (data.Length >= 2))
            {
                int dataLen = data[1];
                // The frame occupies the 4 header bytes, LE body bytes, CS and ED, so ED sits at
                // index 5 + LE. For example, LE 7 puts ED at index 12, giving a total length of
                // 13.
                int dataEnds = ((4 + dataLen + 2) - 1);
                if ((data.Length > dataEnds) && (data[dataEnds] == (byte)VarDef.ZBusDelimiter.ED))
                {
                    length = dataEnds + 1;
                    return (int)VarDef.ZBusDelimiter.SD2;
                }
            }
            // The data.Length check is always true here, because the empty case was handled above.
            if ((data[0] == (byte)VarDef.ZBusDelimiter.SC) && (data.Length >= 1))
            {
                length = 1;
                return (int)VarDef.ZBusDelimiter.SC;
            }
            return -1;
        }
        /// <summary>
        /// Парсит полученный пакет.
        /// </summary>
        private static int DecodeFrameSD1(ref ZBusFrame zbf, ref byte[] data, byte TS, VarDef.ZBusCommand DefaultCMD, VarDef.ZBusStationStatus status)
        {
            /*
                SAP0 - сеансовый атом пакетирования "распознавание правильного запроса мастера" - 100% правило
                
                8.3.1 Короткий формат (кадра данных без поля данных) SD1 с длиной 6 байтов.

                Признак степени функции SD1
                DA Адрес получателя
                SC Адрес отправителя 
                FC Контрольный байт (8.3.2)
                FCS Расчетная контрольная сумма. Сумма по модулю 256 полей DA+SA+FC.
                ED Признак конца кадра (16Н).
            */
            zbf.Valid = true;
            zbf.DA = data[1];
            // Outside master mode, frames that are neither for our TS nor for broadcast 0x7F are
            // rejected as -1. Bit 7 is ignored in the comparison.
            if ((status != VarDef.ZBusStationStatus.Master) && (((zbf.DA & 0x7F) != TS) && ((zbf.DA & 0x7F) != VarDef.kZBusBroadcastAddress)))
            {
                return -1;
            }
            zbf.FC = data[2];
            zbf.FCS = data[3];
            zbf.ED = data[4];
            zbf.DataLength = 0;
            return 0;
        }

        /// <summary>
        /// Парсит полученный пакет.
        /// </summary>
        private static int DecodeFrameSD2(ref ZBusFrame zbf, ref byte[] data, byte TS, VarDef.ZBusCommand DefaultCMD, VarDef.ZBusStationStatus status)
        {

            /*
                SAP0 - сеансовый атом пакетирования "распознавание правильного запроса мастера" - 100% правило
                
                
                    8.3.2 Длинный формат (кадра данных с полем данных) SD2
                    (кадры DO, PO и Ack)

                    SD2 Признак степени функции
                    LE Длина кадра без DEL, LE, LER и CS
                    4..249
                    LER Эхо длины кадра (LE)
                    4..249
                    SD2 Признак степени функции
                    DA Адрес получателя
                    SC Адрес отправителя
                    FC Контрольный байт (8.3.2)
                    FCS Расчетная контрольная сумма. Сумма по модулю 256 полей
                    DA+SA+FC+Данные.
                    ED Признак конца кадра (16(h)).
                    данные
                
                
            */

            zbf.LE = data[1];
            zbf.LEr = data[2];
            // LE must equal its echo and the second delimiter must match, otherwise the frame is
            // malformed (-2). LE below 2 cannot hold DA and FC.
            if ((zbf.LE != zbf.LEr) || (zbf.LE < 2) || (data[3] != (byte)VarDef.ZBusDelimiter.SD2))
            {
                return -2;
            }
            zbf.Valid = true;
            zbf.DA = data[4];
            if ((status != VarDef.ZBusStationStatus.Master) && (((zbf.DA & 0x7F) != TS) && ((zbf.DA & 0x7F) != VarDef.kZBusBroadcastAddress)))
            {
                return -1;
            }
            zbf.FC = data[5];
            // ED is re-read from the position computed by FindFrame, which has already checked
            // that it is in range. The checksum is not checked.
            zbf.ED = data[4 + zbf.LE + 2 - 1];
            int dataOffset = 6;
            zbf.DataLength = zbf.LE - 2; // da + fc
            // есть служебный байт (cmd)
            if (ZBusUtility.HasFlags(zbf.DA, 0x80))
            {
                zbf.CMD = (VarDef.ZBusCommand)data[dataOffset++];
                zbf.DataLength -= 1; // cmd 
            }
            // This guards against LE 2 with a command bit (length -1) and against bodies larger
            // than the 247-byte Data array.
            if ((zbf.DataLength < 0) || (zbf.DataLength > zbf.Data.Length) || (dataOffset + zbf.DataLength > data.Length))
            {
                zbf.Valid = false;
                return -2;
            }
            System.Buffer.BlockCopy(data, dataOffset, zbf.Data, 0, zbf.DataLength);
            return 0;
        }

        /// <summary>
        /// Парсит полученный пакет.
        /// </summary>

        private static int DecodeFrameSC(ref ZBusFrame zbf)
        {
            /*
                8.3.3 Короткий формат (кадр подтверждения) SC
                SC Признак кадра подтверждения
            */
            zbf.Valid = true;
            // A bare SC is always treated as a positive acknowledgement.
            zbf.FrameType = ZBusFrameType.ShortAcknowledge;
            zbf.DataLength = 0;
            zbf.ACK = VarDef.ZBusACK.OK;
            return 0;
        }

        /// <summary>
        /// Парсит полученный пакет.
        /// </summary>

        public static int DecodeFrame(VarDef.ZBusDelimiter delimiter, ref ZBusFrame zbf, ref byte[] data, byte TS, VarDef.ZBusCommand DefaultCMD, VarDef.ZBusStationStatus status)
        {
            int result = -2;
            // Valid is reset and CMD is set to the default before decoding, so a frame without a
            // command byte does not keep an older command.
            zbf.Valid = false;   // assume bad frame
            zbf.CMD = DefaultCMD;
            switch (delimiter)
            {
                case VarDef.ZBusDelimiter.SD1:
                    result = DecodeFrameSD1(ref zbf, ref data, TS, DefaultCMD, status);
                    break;
                case VarDef.ZBusDelimiter.SD2:
                    result = DecodeFrameSD2(ref zbf, ref data, TS, DefaultCMD, status);
                    break;
                case VarDef.ZBusDelimiter.SC:
                    result = DecodeFrameSC(ref zbf);
                    break;
                default:
                    result = -2;
                    break;
            }
            if (result != 0)
            {
                return result;
            }
            // здесь пакет правильный
            /*
                SAP12	В том случае, когда статус активная станция проверяется
                        по адресу, в протоколе предусмотрена возможность получения
                        широковещательных запросов и запросов, адресованных
                        станции данного типа, от других станций ПТС.
            */
            zbf.DA &= 0x7F; // в кадре статус активности и тип передачи объединены.
            // если получили широковещательный запрос, то заменяем DA на TS
            if (zbf.DA == VarDef.kZBusBroadcastAddress)
            {
                zbf.DA = TS;
            }
            // Bit 6 marks a request frame. The low nibble selects the function, and bits 4-5 in
            // replies carry the station type.
            zbf.FC &= 0x7F;
            // SAP 6 определяет func code для master и slave
            if (ZBusUtility.HasFlags(zbf.FC, (byte)VarDef.ZBusFC.C1) == true) /* для мастера - запрос */
            {
                switch ((VarDef.ZBusFCTransmissionFunc)(zbf.FC & 0xF))
                {
                    case VarDef.ZBusFCTransmissionFunc.SDALOW:
                    case VarDef.ZBusFCTransmissionFunc.SDAHIGH:
                        zbf.FrameType = ZBusFrameType.SDA; // master->slave
                        break;
                    case VarDef.ZBusFCTransmissionFunc.SDNLOW:
                    case VarDef.ZBusFCTransmissionFunc.SDNHIGH:
                        zbf.FrameType = ZBusFrameType.SDN; // master->slave
                        break;
                    case VarDef.ZBusFCTransmissionFunc.SRDLOW:
                    case VarDef.ZBusFCTransmissionFunc.SRDHIGH:
                        zbf.FrameType = ZBusFrameType.SRD; // master<->slave
                        break;
                    case VarDef.ZBusFCTransmissionFunc.RequestFDLStatus:
                        zbf.FrameType = ZBusFrameType.RequestFDLStatusWithReply; // master<->slave
                        break;
                    default:
                        // An unknown request function makes the whole decode fail with -2, even
                        // though the frame itself parsed correctly.
                        zbf.Valid = false;
                        result = -2;
                        break;
                }
            }
            else
            { /* slave */
                zbf.FrameType = ZBusFrameType.Reply;    // responce, quick responce or short acknowledge
                // тоже определяем какой ответ был от устройства
                zbf.ACK = (VarDef.ZBusACK)(zbf.FC & 0xF);
                zbf.StnType = (VarDef.ZBusStationStatus)((zbf.FC & 0x30) >> 4);
            }
            return result;
        }
    }
}
