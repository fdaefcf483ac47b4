using System;
using Dalmemex.ZBUS.Transport;
using Dalmemex.ZBUS.Helpers;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Основной класс, реализующий протокол обмена данными по ZBus.
    /// </summary>
    internal class ZBus : IDisposable
    {
        /// <summary>
        /// Объект для работы с транспортным уровеннем
        /// вынесен в отдельный класс. 
        /// В теории можно использовать сторонний.
        /// </summary>
        ZBusTransport transport;

        /// <summary>
        /// Объект для работы со списком станций в линии.
        /// Создается на основе HSA.
        /// </summary>
        GAPL gapl;

        #region M/S
        /// <summary>
        /// Последний бит FCS.FCB со стороны мастера.
        /// </summary>
        bool FCBM;
        /// <summary>
        /// Номер последней команды со стороны мастера.
        /// Необходимо для перезапроса данных.
        /// </summary>
        VarDef.ZBusCommand CMDM;
        /// <summary>
        /// Статус последней передачи со стороны мастера.
        /// Необходимо для перезапроса данных.
        /// </summary>
        byte statM;
        /// <summary>
        /// Передаваемые данные со стороны мастера.
        /// Необходимо для перезапроса данных.
        /// </summary>
        byte[] dataUnitM;
        #endregion

        /// <summary>
        /// Текущее состояние станции
        /// </summary>
        VarDef.ZBusStationState stationState;
        /// <summary>
        /// The default is Master. This value is shifted into bits 4-5 of FC for frames without C1,
        /// and it disables the DA filtering in DecodeFrame.
        /// </summary>
        VarDef.ZBusStationStatus stationStatus = VarDef.ZBusStationStatus.Master;

        /// <summary>
        /// Текущее состояние станции.
        /// </summary>
        public VarDef.ZBusStationState StationState
        {
            get { return stationState; }
            private set { stationState = value; }
        }

        /// <summary>
        /// Адрес станции в кольце
        /// </summary>
        byte hsa;

        /// <summary>
        /// Тестируемая станция
        /// </summary>
        byte ts;

        /// <summary>
        /// Статус станции: Мастер/Слейв.
        /// </summary>
        public VarDef.ZBusStationStatus StationStatus
        {
            get { return stationStatus; }
            private set { stationStatus = value; }
        }
        /// <summary>
        /// Адрес станции в кольце
        /// </summary>
        public byte HSA
        {
            get { return hsa; }
            set
            {
                // Addresses 0 and 126..127 are rejected. By the checks in ZBusFrame, 0x7F is the
                // broadcast address.
                if ((value < VarDef.kZBusMinValidAddress) || (value > VarDef.kZBusMaxValidAddress))
                {
                    throw new ArgumentOutOfRangeException("HS должен быть в диапазоне 1-125");
                }
                hsa = value;
            }
        }

        /// <summary>
        /// Адрес тестируемой станции
        /// </summary>
        public byte TS
        {
            get { return ts; }
            set
            {
                // Zero is accepted here as a separate case, while 126 and 127 are rejected.
                if (value != 0)
                {
                    if ((value < VarDef.kZBusMinValidAddress) || (value > VarDef.kZBusMaxValidAddress))
                    {
                        throw new ArgumentOutOfRangeException("TS должен быть в диапазоне 0-125");
                    }
                }
                ts = value;
            }
        }

        int frameRepeatCounter;
        /// <summary>
        /// Количество повторных передач кадра при относительном
        /// таймауте (когда ответ отсуствует более чем 25ms)
        /// </summary>
        public int FrameRepeatCounter
        {
            get { return frameRepeatCounter; }
            set
            {
                // The send loops reset and increment this counter themselves. A value set from
                // outside is therefore overwritten on the next request.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("FrameRepeateCounter не может быть меньше 0");
                }
                frameRepeatCounter = value;
            }
        }

        ZBusFrame rxFrame = new ZBusFrame();
        /// <summary>
        /// Принятый кадр
        /// </summary>
        public ZBusFrame RxFrame { get { return rxFrame; } }

        #region Конструкторы и деструкторы, инициализация
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="transport">Транспортный уровень (последовательный порт).</param>
        public ZBus(ZBusTransport transport)
        {
            // This runs before anyone can set HSA or TS, so the GAP list is always built with
            // length 1 and test station 0.
            this.transport = transport;
            // вычисляем кольца, список станций
            gapl = new GAPL(HSA + 1, TS);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Exceptions from closing the port are swallowed so that Dispose never throws.
                    // The transport reference is nulled afterwards.
                    DisposableUtility.Dispose(ref transport);
                }
                catch { }
            }
        }
        #endregion
        
        /// <summary>
        /// Отправка короткой квитанции
        /// </summary>
        public int SendFrameShortAcknowledgement()
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte)VarDef.ZBusDelimiter.SC;
            return transport.Transmit(ref buffer);
        }

        /// <summary>
        /// Отправка короткого кадра запроса оп данных
        /// </summary>
        /// <param name="da">Адрес</param>
        /// <param name="fc">Контрольный байт</param>
        /// <param name="useSYN">Использовать префикс Sync?</param>
        /// <returns></returns>
        public int SendFrameNoData(byte da, byte fc, bool useSYN)
        {
            // A 256-byte buffer is used, but this frame is always 5 bytes, because the array is
            // trimmed before sending.
            byte[] txBuffer = new byte[256];
            int txBufferIndex = 0;

            // формируем переменные из адреса и контрольного
            // байта. подставляем недостающие значения
            if ((fc & (byte)VarDef.ZBusFC.C1) > 0)
            {
                fc &= unchecked((byte)~VarDef.ZBusFC.FCB);
                fc &= unchecked((byte)~VarDef.ZBusFC.FCV);
            }
            else
            {
                // Without C1 the frame is treated as a reply, so the caller's da is replaced by
                // our TS and our station status is placed in bits 4-5 (mask 48 = 0x30).
                da = this.TS; // адрес нашей станции
                fc |= (byte)(48 & ((byte)this.StationStatus << 4));
            }

            // кадр без поля данных. стандартный
            // заполняем байты кадра активной станции
            txBuffer[txBufferIndex++] = (byte)VarDef.ZBusDelimiter.SD1;
            txBuffer[txBufferIndex++] = da;                             /* да - адрес назначения */
            txBuffer[txBufferIndex++] = fc;                             /* fc - контрольный байт */
            // The checksum covers DA and FC only. For example, DA 0x05 and FC 0x49 give CS 0x4E.
            txBuffer[txBufferIndex++] = CalcChecksum(ref txBuffer, 1, 2); /* cs - контрольная сумма расчитываем начиная с da до последнего байта данных */
            txBuffer[txBufferIndex++] = (byte)VarDef.ZBusDelimiter.ED;  /* ed - конец кадра */

            // изменяю длину передаваемого пакета
            Array.Resize(ref txBuffer, txBufferIndex);

            return this.transport.Transmit(ref txBuffer);
        }

        /// <summary>
        /// Отправка кадра запроса данных
        /// </summary>
        /// <param name="da">Адрес</param>
        /// <param name="fc">Контрольный байт</param>
        /// <param name="cmd">Команда</param>
        /// <param name="data">Данные</param>
        /// <param name="useFC">использовать бит FC?</param>
        /// <param name="useSYN">Использовать префикс Sync?</param>
        /// <returns></returns>
        public int SendFrameVariableData(byte da, byte fc, VarDef.ZBusCommand cmd, byte[] data, bool useFC, bool useSYN)
        {
            byte[] txBuffer = new byte[256];
            int txBufferIndex = 0;
            int txDataLength;
            int dataUnitLength = 0;

            // The previous reply length is cleared before sending, so a failed exchange leaves no
            // stale length behind.
            RxFrame.DataLength = 0;

            // длина блока данных
            if (data != null)
            {
                dataUnitLength = data.Length;
            }
            // длина кадра: da + fc + данные
            txDataLength = dataUnitLength + 2;

            if ((fc & (byte)VarDef.ZBusFC.C1) > 0)
            {
                fc &= unchecked((byte)~VarDef.ZBusFC.FCB);
                fc &= unchecked((byte)~VarDef.ZBusFC.FCV);
                if (useFC == true)
                {
                    // The FCV and FCB bits are taken from the station's GAP slot before the
                    // toggle, so this frame carries the current value and the next new frame
                    // carries the flipped one; a retry, sent after the toggle, flips it back.
                    if (gapl.Items[da & 0x7F].FCV == true)
                    {
                        fc |= (byte)VarDef.ZBusFC.FCV;
                    }
                    if (gapl.Items[da & 0x7F].FCB == (FrameRepeatCounter == 0))
                    {
                        fc |= (byte)VarDef.ZBusFC.FCB;
                    }
                    // The counter is nonzero only on a retry from SendFrameVariableDataReceive. A
                    // retry therefore resends the same FCB, so the station can recognise the
                    // repeat.
                    if (FrameRepeatCounter == 0)
                    {
                        // при повторной передаче бит FCB
                        // не меняется (MSV1)
                        gapl.FCBToggle((byte)(da & 0x7F));
                    }
                }
            }
            else
            {
                da = this.TS; /* наш адрес */
                fc |= (byte)(48 & ((byte)this.StationStatus << 4));
            }
            if (cmd != VarDef.ZBusCommand.Default)
            {
                // Bit 7 of DA marks the presence of a command byte. DecodeFrameSD2 relies on this
                // same bit to find CMD.
                da |= 0x80; // признак наличия байта команды
                txDataLength += 1;   // добавляем байт для команды
            }

            // заполняем байты кадра
            txBuffer[txBufferIndex++] = (byte)VarDef.ZBusDelimiter.SD2;         /* префикс кадра */
            // The length is cast to byte. Data longer than 253 bytes would wrap LE, and data
            // longer than 250 bytes overruns the 256-byte buffer in BlockCopy.
            txBuffer[txBufferIndex++] = (byte)txDataLength;		/* LE - длина кадра */
            txBuffer[txBufferIndex++] = (byte)txDataLength;		/* LEr */
            txBuffer[txBufferIndex++] = (byte)VarDef.ZBusDelimiter.SD2;			/* префикс кадра */
            txBuffer[txBufferIndex++] = da;                     /* da - адрес назначения */
            txBuffer[txBufferIndex++] = fc;                     /* fc - контрольный байт */

            // если не None(0), то записываем
            if (cmd != VarDef.ZBusCommand.Default)
            {
                txBuffer[txBufferIndex++] = (byte)cmd;			/* команда*/
            }
            // если есть блок данных
            if (dataUnitLength > 0)
            {
                Buffer.BlockCopy(data, 0, txBuffer, txBufferIndex, data.Length);
                txBufferIndex += data.Length;
            }
            // контрольная сумма
            txBuffer[txBufferIndex++] = CalcChecksum(ref txBuffer, 4, txDataLength);
            // конец кадра
            txBuffer[txBufferIndex++] = (byte)VarDef.ZBusDelimiter.ED;
            // изменяем длину блока данных
            Array.Resize(ref txBuffer, txBufferIndex);

            return transport.Transmit(ref txBuffer);
        }

        /// <summary>
        /// Повторная передача последнего ответа с данными.
        /// </summary>
        void RepeatSRDAnswer()
        {
            // Reply frames take the no-C1 branch, so DA is replaced with TS and no FCB/FCV
            // handling applies.
            const bool useFC = false;
            const bool useSYN = false;

            // повторяем передачу
            SendFrameVariableData(0, (byte)((byte)this.StationStatus << 4 | statM), CMDM, dataUnitM, useFC, useSYN);
        }

        /// <summary>
        /// Положительный запрос: отправка ответа с данными.
        /// </summary>
        /// <param name="cmd">Команда</param>
        /// <param name="data">Данные</param>
        /// <param name="stat">Статус</param>
        /// <returns></returns>
        public int SendSRDAnswer(VarDef.ZBusCommand cmd, ref byte[] data, byte stat)
        {
            // передаем ответ мастеру
            int res = SendFrameVariableData(0, (byte)((byte)this.StationStatus << 4 | stat), cmd, data, false, false);
            // на будущее
            CMDM = cmd; statM = stat;
            // A private copy is kept so that a later change to the caller's array does not alter a
            // repeated answer.
            dataUnitM = new byte[data.Length];
            Buffer.BlockCopy(data, 0, dataUnitM, 0, data.Length);

            return res;
        }

        /// <summary>
        /// Прием данных.
        /// </summary>
        /// <returns>The int</returns>
        private int Receive()
        {
            byte[] inData = transport.Receive();
            if (inData == null)
            {
                // -2 means silence, and it is the only code that triggers a retry in the send
                // loops.
                return -2;
            }
            return Parse(ref inData);
        }

        /// <summary>
        /// Получения пакета и его обработка.
        /// </summary>
        /// <param name="data">Полсученные данные.</param>
        /// <returns></returns>
        private int Parse(ref byte[] data)
        {
            int length = 0;

            // пакетная обработка данных
            int dataType = ZBusFrame.FindFrame(ref data, ref length);
            // Unrecognised bytes are reported as silence (-2), so a garbled reply is retried just
            // like a missing one.
            if (dataType < 0)
            {
                // если пакет пакет не получился, то переходим к следующей станции
                return -2;
            }
            // Trailing bytes after the first complete frame are dropped. Only one frame per read
            // is decoded.
            Array.Resize<byte>(ref data, length);
            dataType = ZBusFrame.DecodeFrame((VarDef.ZBusDelimiter)dataType, ref rxFrame, ref data, TS, VarDef.ZBusCommand.Default, StationStatus);
            // A decode error is passed through as is. -1 means the frame was addressed to another
            // station, and -2 means a malformed frame.
            if (dataType != 0)
            {
                return dataType;
            }
            // SAP18	В MSV0 корректируется адрес назначения DA исходя их текущего состояния
            // если пакет пакет корректный, то работаем с ним
            // так как у нас корректный пакет то можем вычислить следующую станцию
            // если был получен короткий ответ, то корректируем назначение по состоянию мастера
            if (RxFrame.FrameType == ZBusFrameType.ShortAcknowledge)
            {
                // A bare SC has no address, so its destination is inferred: our TS while waiting
                // for a reply, otherwise the next address up, which wraps to 0 past HSA.
                if (this.StationState == VarDef.ZBusStationState.AwaitDataResp)
                {
                    RxFrame.DA = TS;
                }
                else
                {
                    // приводит к активной станции так как опрос должен выполняться
                    // только активными станциями
                    RxFrame.DA = (byte)(TS + 1);
                    if (RxFrame.DA > HSA)
                    {
                        RxFrame.DA = 0;
                    }
                }
            }
            // если мы находимся в состоянии мастера, то адрес назначения
            // не должен изменяться
            if (StationStatus == VarDef.ZBusStationStatus.Master)
            {
                RxFrame.DA = TS;
            }
            // если адрес совпадает с нашим или получена короткая квитанция
            if ((RxFrame.DA == TS) || (RxFrame.FrameType == ZBusFrameType.ShortAcknowledge))
            {
                if ((RxFrame.FrameType == ZBusFrameType.Reply) ||
                    (RxFrame.FrameType == ZBusFrameType.ShortAcknowledge))
                {
                    // Replies and short acknowledgements only reset the repeat counter. The reply
                    // content stays in RxFrame for the caller.
                    ReceivedReply();
                    return 0;
                }
                ReceivedRequest();
                return 0;
            }
            // пакет не приняли
            return -1;
        }

        /// <summary>
        /// Обработка полученного ответа: сброс счётчика повторов.
        /// </summary>
        private void ReceivedReply()
        {
            FrameRepeatCounter = 0;
        }

        /// <summary>
        /// Обработка полученного запроса.
        /// </summary>
        private void ReceivedRequest()
        {
            // MSV0 - Ответ на запрос данных
            if ((FCBM == ZBusUtility.HasFlags(RxFrame.FC, (byte)VarDef.ZBusFC.FCB)) &&
                (ZBusUtility.HasFlags(RxFrame.FC, (byte)VarDef.ZBusFC.FCV)) &&
                (RxFrame.FrameType == ZBusFrameType.SRD))
            {
                RepeatSRDAnswer();
            }

            // if FC is valid
            if (ZBusUtility.HasFlags(RxFrame.FC, (byte)VarDef.ZBusFC.FCV))
            {
                // The master's FCB is remembered only when FCV marks it as valid. Requests without
                // FCV never affect repeat detection.
                FCBM = ZBusUtility.HasFlags(RxFrame.FC, (byte)VarDef.ZBusFC.FCB);
            }
        }
        #region Send Request
        /// <summary>
        /// Отправка запроса данных
        /// </summary>
        private int SendFrameVariableDataReceive(byte da, byte fc, VarDef.ZBusCommand cmd, byte[] data, bool useFC, bool useSYN)
        {

            int result = 0;
            // The counter is reset before the first send so that SendFrameVariableData toggles FCB
            // exactly once for this request.
            this.FrameRepeatCounter = 0;
            //  Начало работы ядра
            while (true)
            {
                //  Время отправки данных
                if (SendFrameVariableData(da, fc, cmd, data, useFC, useSYN) != 0)
                {
                    result = -1;
                    break;
                }
                // Время ожидания данных
                this.StationState = VarDef.ZBusStationState.AwaitDataResp;

                result = Receive();

                this.StationState = VarDef.ZBusStationState.ActiveIdle;

                // Any result other than silence ends the loop, including a decode error or a frame
                // for another station. Only -2 is retried.
                if (result != -2)
                {
                    break;
                }
                // This allows at most three transmissions, the first plus two repeats.
                // FrameRepeatCounter is used here, and the transport's Retries value is not.
                if (this.FrameRepeatCounter >= 2)
                {
                    // da is used without masking here, so an address of 128 or more throws. A
                    // station that stays silent is marked Unused.
                    gapl.Items[da].StationState = GAPState.Unused;

                    break;
                }
                // Incrementing before the next send makes the resend keep the same FCB.
                this.FrameRepeatCounter++;
            }

            return result;
        }
        /// <summary>
        /// This sends a no-data frame and retries on silence up to repeat extra times, for example
        /// repeat 0 means one attempt. The station is marked Slave on any answer and Unused after
        /// the last silent attempt.
        /// </summary>
        private int SendFrameNoDataReceive(byte da, byte fc, bool useSYN, int repeat)
        {
            int result = 0;
            this.FrameRepeatCounter = 0;
            //  Начало работы ядра
            while (true)
            {
                //  Время отправки данных
                if (SendFrameNoData(da, fc, useSYN) != 0)
                {
                    result = -1;
                    break;
                }
                // Время ожидания данных
                this.StationState = VarDef.ZBusStationState.AwaitDataResp;

                result = Receive();

                this.StationState = VarDef.ZBusStationState.ActiveIdle;

                // A decode error or a foreign frame still counts as an answer, so the station is
                // marked as responding.
                if (result != -2)
                {
                    // станция отвечает, запоминаем
                    gapl.Items[da].StationState = GAPState.Slave;
                    break;
                }
                if (this.FrameRepeatCounter >= repeat)
                {
                    // станция не ответила, вычеркиваем
                    gapl.Items[da].StationState = GAPState.Unused;
                    break;
                }
                this.FrameRepeatCounter++;
            }

            return result;
        }

        /// <summary>
        /// Запрос диагностических данных
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        public int ReadDiagData(byte da)
        {
            byte fc = 0x4D;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.ReadDiagData, null, true, false);
        }

        /// <summary>
        /// Запрос параметров станции
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        public int GetPrm(byte da)
        {
            byte fc = 0x4D;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.GetPrm, null, true, false);
        }

        /// <summary>
        /// Рассылка или запись параметров
        /// </summary>
        /// <param name="da"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int SetPrm(byte da, byte[] data)
        {
            byte fc = 0x45;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.SetPrm, data, true, false);
        }

        /// <summary>
        /// Запрос конфигурации
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        public int GetCfg(byte da)
        {
            byte fc = 0x4D;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.GetCfg, null, true, false);
        }

        /// <summary>
        /// Рассылка или запись конфигурации
        /// </summary>
        /// <param name="da"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int CheckCfg(byte da, byte[] data)
        {
            byte fc = 0x45;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.CheckCfg, data, true, false);
        }



        /// <summary>
        /// Запрос данных ввода-вывода
        /// </summary>
        /// <param name="da"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int DataExchange(byte da, byte[] data)
        {
            byte fc = 0x4D;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.Default, data, true, false);
        }

        /// <summary>
        /// Широковещательная команда для всех станций.
        /// </summary>
        public int GlobalControl(byte ctrl, byte groupAlloc)
        {
            // The group allocation follows the control byte in the payload, two bytes in all.
            byte[] data = {ctrl, groupAlloc};
            byte da = VarDef.kZBusBroadcastAddress;
            byte fc = 0x46;

            // This is a broadcast, so no reply is awaited, and useFC false leaves the FCB/FCV
            // state of all stations unchanged.
            if (SendFrameVariableData(da, fc, VarDef.ZBusCommand.GlobalControl, data, false, false) != 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Запрос данных слотов/индексов
        /// </summary>
        /// <param name="da"></param>
        /// <param name="slotId"></param>
        /// <param name="indexId"></param>
        /// <param name="dataSize"></param>
        /// <returns></returns>
        public int SlotServiceRead(byte da, byte slotId, byte indexId, byte dataSize)
        {
            byte[] data = {(byte)SlotServiceCmd.Read, slotId, indexId, dataSize};

            byte fc = 0x4D;

            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.SlotService, data, true, false);
        }
        /// <summary>
        /// Запись данных слотов/индексов
        /// </summary>
        /// <param name="da"></param>
        /// <param name="slotId"></param>
        /// <param name="indexId"></param>
        /// <param name="reqDataSize"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int SlotServiceWrite(byte da, byte slotId, byte indexId, byte reqDataSize, byte[] data)
        {
            // The payload is a 4-byte header (operation 0x04, slot, index, size) followed by data.
            // A null data array throws here.
            byte[] sendData = new byte[4 + data.Length];

            sendData[0] = (byte)SlotServiceCmd.Write;
            sendData[1] = slotId;
            sendData[2] = indexId;
            sendData[3] = reqDataSize;

            Buffer.BlockCopy(data, 0, sendData, 4, data.Length);

            byte fc = 0x4D;
            return SendFrameVariableDataReceive(da, fc, VarDef.ZBusCommand.SlotService, sendData, true, false);
        }
        #endregion
        #region Send Request W/R
        /// <summary>
        /// Отправка запроса статусов станции с ожиданием ответа
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        public int SendRequestFDLStatuswithReply(byte da)
        {
            byte fc = 0x49;
            // A repeat count of 0 means one attempt only. The result also updates the station's
            // GAP state.
            return SendFrameNoDataReceive(da, fc, false, 0);
        }
        #endregion

        /// <summary>
        /// Расчет контрольной суммы.
        /// </summary>
        private byte CalcChecksum(ref byte[] data, int startIndex, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // This check guards against a start index that lies past the end of the buffer.
            if (startIndex >= data.Length)
            {
                throw new ArgumentException("startIndex");
            }
            if (startIndex + length > data.Length)
            {
                throw new ArgumentException("length");
            }

            unchecked
            {
                // The sum wraps naturally in a byte, so the final % 256 changes nothing. For
                // example, 0xF0 + 0x20 gives 0x10.
                byte cs = 0;
                for (int i = startIndex; i < startIndex + length; i++)
                {
                    cs += data[i];
                }
                return (byte)(cs % 256);
            }
        }
    }
}
