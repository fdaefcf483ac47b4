/*
 * Runs a serial bus master. The constructor opens the serial transport, builds one slave record
 * for each address from 0 to 125, and starts a background worker thread that does all the traffic
 * on the bus. Each pass of the worker does several things in order. It exchanges cyclic data with
 * active slaves that are in DataExchange. It moves the other active slaves through the PowerOn,
 * WaitParameterization, WaitIOConfiguration, PreDataExchange and DataExchange states. It drains
 * the commands queued by callers. It probes one address to grow or shrink the active list, and it
 * sends a sync about once a second. The public Get and SlotService calls enqueue a command and
 * block on its event for up to 5 seconds, while the Set, Read and Write calls touch the slave
 * records directly from the caller's thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Dalmemex.ZBUS.Helpers;

namespace Dalmemex.ZBUS.Device
{
    public sealed class ZBusMaster : IDisposable
    {
        /// <summary>
        /// Protocol object for the bus. Each helper below reads zbus.RxFrame right after its own
        /// request, so a reply is only meaningful until the next request goes out.
        /// </summary>
        private ZBus zbus;

        private Thread zbmThread;

        /// <summary>
        /// Set by Dispose. The worker tests it with a zero timeout at the top of each pass, so a
        /// stop takes effect when the current pass ends.
        /// </summary>
        private ManualResetEvent stopEvent;
        /// <summary>
        /// Raised from the worker thread when a slave joins or leaves ActiveSlaveList.
        /// </summary>
        public event EventHandler<ZBusMasterSlaveLiveListChangedEventArgs> SlaveLiveListChanged; 
        /// <summary>
        /// Table indexed by bus address, so entry i has Address i. This class fills it once in the
        /// constructor and never replaces entries, so the references in ActiveSlaveList stay the
        /// same objects.
        /// </summary>
        public List<ZBusSlave> SlaveLiveList { get; }
        /// <summary>
        /// Slaves found answering on the bus. Additions replace the list with a new copy sorted by
        /// address, while removals change the current list in place.
        /// </summary>
        public List<ZBusSlave> ActiveSlaveList { get; private set; } = new List<ZBusSlave>(0);
        public ZBusMaster(string portName, int baudrate)
        {
            try
            {
                var zbTransport = new Transport.ZBusTransportSerial(portName, baudrate);
                zbus = new ZBus(zbTransport);
            }
            catch (ZBusException)
            {
                throw;
            }

            SlaveLiveList = new List<ZBusSlave>();
            // The counter runs from 0 to 125, which keeps each entry's index equal to its address.
            for (byte i = 0; i < 126; i++)
            {
                SlaveLiveList.Add(new ZBusSlave(i));
            }

            stopEvent = new ManualResetEvent(false);
            // As a background thread it does not keep the process alive if Dispose is never
            // called.
            zbmThread = new Thread(ZBusMasterThread)
            {
                Name = "ZBusMasterThread",
                IsBackground = true
            };
            zbmThread.Start();
        }
        #region IDisposable
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The stop event is set and the worker joined before the bus is disposed, so the worker
        /// loop is asked to end before its transport goes away.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (zbmThread != null)
                {
                    stopEvent.Set();
                    // Waits for the worker for 3 seconds at most.
                    zbmThread.Join(3000);
                }
                DisposableUtility.Dispose(ref zbus);
            }
        }
        #endregion

        #region working thread and handlers

        /// <summary>
        /// Filled by caller threads through EnqueueZBMCommand. The worker drains it completely on
        /// each pass.
        /// </summary>
        private readonly ConcurrentQueue<ZBMCommand> zbmCmdQueue =
            new ConcurrentQueue<ZBMCommand>();

        /// <summary>
        /// Worker loop, with the stop check, cyclic work, acyclic work, command queue, one-address
        /// probe, sync and a 10 ms sleep on each pass.
        /// </summary>
        public void ZBusMasterThread()
        {
            // The probe starts at 1, so address 0 is never probed and never joins the active list
            // this way.
            var slaveIndex = (byte)1;
            // Backdated by 10 seconds, so the sync test sees 10 elapsed seconds on the first pass
            // and sends a sync at once.
            var lastSyncTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(10));
            while (true)
            {
                if (stopEvent.WaitOne(0)) break;


                // Cyclic exchange runs for every slave before any acyclic step. A slave that an
                // acyclic step moves into DataExchange gets its first data exchange on the next
                // pass.
                foreach (var slave in ActiveSlaveList)
                {
                    DoCyclicWork(slave);
                }
                foreach (var slave in ActiveSlaveList)
                {
                    DoAcyclicWork(slave);
                }

                // Each queued command runs to the end before the next one. The bus is used only by
                // this thread, so queued requests never overlap with cyclic traffic.
                while (zbmCmdQueue.TryDequeue(out var currCmd))
                {
                    switch (currCmd.Cmd)
                    {
                        case VarDef.ZBusCommand.Default:
                        case VarDef.ZBusCommand.SetSlaveAddress:
                        case VarDef.ZBusCommand.SetPrm:
                        case VarDef.ZBusCommand.CheckCfg:
                        case VarDef.ZBusCommand.ReadDiagData:
                        case VarDef.ZBusCommand.GlobalControl:
                        case VarDef.ZBusCommand.ReadInput:
                        case VarDef.ZBusCommand.ReadOutput:
                            //не реализовано, используются внутренние команды класса
                            continue;
                        // The reply is stored in the slave's Prm, and Result tells the waiting
                        // caller whether it may copy it.
                        case VarDef.ZBusCommand.GetPrm:
                            currCmd.Result = GetPrm(SlaveLiveList[currCmd.Address]);
                            // The caller may already have given up after its 5 second wait and
                            // disposed the command, which closes the event. The
                            // ObjectDisposedException is swallowed so the worker keeps running.
                            if (currCmd.MRE != null)
                                try { currCmd.MRE.Set(); }
                                catch (ObjectDisposedException)
                                {
                                    ;
                                }
                            continue;
                        case VarDef.ZBusCommand.GetCfg:
                            currCmd.Result = GetCfg(SlaveLiveList[currCmd.Address]);
                            if (currCmd.MRE != null)
                                try { currCmd.MRE.Set(); }
                                catch (ObjectDisposedException)
                                {
                                    ;
                                }
                            continue;
                        // Params[0] picks the sub-command, and Params[1] to Params[3] carry the
                        // slot, index and data size.
                        case VarDef.ZBusCommand.SlotService:
                            var ssCmdId = (SlotServiceCmd)currCmd.Params[0];
                            // Only Read and Write are handled. For any other sub-command the event
                            // is never set, so the caller waits out its 5 seconds and reads the
                            // initial ErrorUnknown.
                            switch (ssCmdId)
                            {
                                case SlotServiceCmd.Read:
                                    {
                                        var slotId = currCmd.Params[1];
                                        var indexId = currCmd.Params[2];
                                        var dataSize = currCmd.Params[3];
                                        // The read data is written straight into the command's
                                        // ResData field through the out argument, for the caller
                                        // to copy after the event fires.
                                        currCmd.Result = SlotServiceRead(SlaveLiveList[currCmd.Address],
                                            slotId, indexId, dataSize, out currCmd.ResData);
                                        if (currCmd.MRE != null)
                                            try { currCmd.MRE.Set(); }
                                            catch (ObjectDisposedException)
                                            {
                                                ;
                                            }
                                    }
                                    break;
                                case SlotServiceCmd.Write:
                                    {
                                        var slotId = currCmd.Params[1];
                                        var indexId = currCmd.Params[2];
                                        var dataSize = currCmd.Params[3];
                                        currCmd.Result = SlotServiceWrite(SlaveLiveList[currCmd.Address],
                                            slotId, indexId, dataSize,
                                            currCmd.ReqData);
                                        if (currCmd.MRE != null)
                                            try { currCmd.MRE.Set(); }
                                            catch (ObjectDisposedException)
                                            {
                                                ;
                                            }
                                    }
                                    break;
                            }
                            continue;
                    }
                }

                try
                {
                    // An OK reply clears the absent flag. A slave still marked absent after the probe
                    // (the probe threw, or HandleTimeoutError counted its timeouts and this probe got
                    // no answer either) leaves the active list.
                    var status = RequestFDLStatus(SlaveLiveList[slaveIndex]);
                    // A slave is flagged either because the probe threw or because
                    // HandleTimeoutError counted too many timeouts during cyclic or acyclic work.
                    if ((SlaveLiveList[slaveIndex].DiagByte1 & DiagByte1Bits.StationNonExistent) != 0)
                    {
                        if (ActiveSlaveList.Contains(SlaveLiveList[slaveIndex]))
                        {
                            ActiveSlaveList.Remove(SlaveLiveList[slaveIndex]);
                            OnSlaveLiveListChanged(new ZBusMasterSlaveLiveListChangedEventArgs(this));
                        }
                    }
                    else if (status == ZBusMasterStatus.OK && (SlaveLiveList[slaveIndex].DiagByte1 & DiagByte1Bits.StationNonExistent) == 0)
                    {
                        // A slave joins the active list only if it also answers a diagnostic read;
                        // with no parameters set it gets the standard block with that read's ident.
                        // The list is re-sorted by address so cyclic work always runs in address
                        // order.
                        if (!ActiveSlaveList.Contains(SlaveLiveList[slaveIndex]) && GetDiag(SlaveLiveList[slaveIndex]) == ZBusMasterStatus.OK)
                        {
                            // An empty Prm means no caller has set parameters. A caller-supplied
                            // block is kept.
                            if (SlaveLiveList[slaveIndex].Prm.Length == 0) SetDefaultPrm(SlaveLiveList[slaveIndex]);
                            ActiveSlaveList.Add(SlaveLiveList[slaveIndex]);
                            ActiveSlaveList = ActiveSlaveList.OrderBy(o => o.Address).ToList();
                            OnSlaveLiveListChanged(new ZBusMasterSlaveLiveListChangedEventArgs(this));
                        }
                    }
                }
                catch (Exception) { }

                // The probe walks addresses 1 to 125. After 125 it wraps to 1 and restarts the
                // sync timer, so a full scan takes at least 125 passes of 10 ms, or 1.25 seconds,
                // plus bus time.
                if (++slaveIndex >= 126)
                {
                    slaveIndex = 1;
                    lastSyncTime = DateTime.Now;
                }

                // This uses the Seconds component of the elapsed time. Because lastSyncTime is
                // reset whenever a sync goes out, this works as an "at least one second" test. For
                // example, at 1.2 s elapsed, Seconds is 1 and the sync is sent.
                if (DateTime.Now.Subtract(lastSyncTime).Seconds >= 1)
                {
                    lastSyncTime = DateTime.Now;
                    zbus.GlobalControl(0, 0);//sync
                }

                // Paces the loop so that an idle bus does not make the thread spin.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Builds a standard parameter block for a slave that answered a diagnostic read but has no
        /// parameters yet. Type joins diagnostic bytes 5 and 6 with byte 5 high, so 0x12 and 0x34
        /// give 0x1234. The serialized bytes are copied into a new array owned by the slave.
        /// </summary>
        private void SetDefaultPrm(ZBusSlave zbS)
        {
            byte statusByte = 0;
            // Only bit 3 of the status byte is set, giving 8.
            statusByte |= 8;
            byte[] prm = Common.Utility.GetBytes(new ZBusSlaveStandartParam()
            {
                Type = (ushort)((zbS.DiagByte5 << 8) | (zbS.DiagByte6)),
                Status = statusByte,
                WatchdogFact = 1000,
                TSDRmin = 11,
                Group = 0,
                Reserved = new byte[4],
            });
            zbS.Prm = new byte[prm.Length];
            Buffer.BlockCopy(prm, 0, zbS.Prm, 0, prm.Length);
        }
        /// <summary>
        /// Slaves that are not in DataExchange return OK without any traffic. This path resets no
        /// counter for them, because HandleTimeoutError is skipped as well.
        /// </summary>
        private ZBusMasterStatus DoCyclicWork(ZBusSlave zbS)
        {
            if (zbS.State != ZBusSlaveState.DataExchange) return ZBusMasterStatus.OK;
            var status = DoDataExchange(zbS);
            HandleTimeoutError(zbS, status);
            return status;
        }
        /// <summary>
        /// ErrorReserved marks that no step ran, as in DataExchange or any state not listed. The
        /// timeout counter is then left alone, since cyclic work already counted that slave.
        /// </summary>
        private ZBusMasterStatus DoAcyclicWork(ZBusSlave zbS)
        {
            var status = ZBusMasterStatus.ErrorReserved;
            switch (zbS.State)
            {
                case ZBusSlaveState.PowerOn:
                    status = DoPowerOn(zbS);
                    break;
                case ZBusSlaveState.WaitParameterization:
                    status = DoParameterization(zbS);
                    break;
                case ZBusSlaveState.WaitIOConfiguration:
                    status = DoWaitIOConfiguration(zbS);
                    break;
                case ZBusSlaveState.PreDataExchange:
                    status = DoPreDataExchange(zbS);
                    break;
                case ZBusSlaveState.DataExchange:

                    break;
            }
            if (status != ZBusMasterStatus.ErrorReserved)
                HandleTimeoutError(zbS, status);
            return status;
        }
        /// <summary>
        /// A failed diagnostic read returns ErrorTimeout, which counts toward the slave's timeout
        /// limit, and the state stays PowerOn for a retry on the next pass.
        /// </summary>
        private ZBusMasterStatus DoPowerOn(ZBusSlave zbS)
        {
            //попытаемся прочитать диагностику, чтобы определить, есть подключенное устройство или нет
            if (GetDiag(zbS) != ZBusMasterStatus.OK) return ZBusMasterStatus.ErrorTimeout;
            zbS.State = ZBusSlaveState.WaitParameterization;
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// A block longer than kZBMaxSizeOfDU (247 bytes) returns ErrorUnknown without being sent.
        /// HandleTimeoutError ignores that code, so the slave stays here and is checked again on
        /// each pass. Both exceptions and a nonzero status become ErrorTimeout.
        /// </summary>
        private ZBusMasterStatus DoParameterization(ZBusSlave zbS)
        {
            if (zbS.Prm.Length > VarDef.kZBMaxSizeOfDU) return ZBusMasterStatus.ErrorUnknown;
            int status = -1;
            try
            {
                status = zbus.SetPrm(zbS.Address, zbS.Prm);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            zbS.State = ZBusSlaveState.WaitIOConfiguration;
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Same pattern as parameterization, but it sends IOCfg. Only a zero status moves the slave
        /// on to PreDataExchange.
        /// </summary>
        private ZBusMasterStatus DoWaitIOConfiguration(ZBusSlave zbS)
        {
            if (zbS.IOCfg.Length > VarDef.kZBMaxSizeOfDU) return ZBusMasterStatus.ErrorUnknown;
            int status = -1;
            try
            {
                status = zbus.CheckCfg(zbS.Address, zbS.IOCfg);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            zbS.State = ZBusSlaveState.PreDataExchange;
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// The fresh diagnostic decides the next state. If any of the three fault bits in byte 1 or
        /// the request bit in byte 2 is set, the slave goes back to WaitParameterization. Otherwise
        /// it enters DataExchange. Both outcomes return OK.
        /// </summary>
        private ZBusMasterStatus DoPreDataExchange(ZBusSlave zbS)
        {
            //попытаемся прочитать диагностику, чтобы определить, есть подключенное устройство или нет
            if (GetDiag(zbS) != ZBusMasterStatus.OK) return ZBusMasterStatus.ErrorTimeout;
            if (((zbS.DiagByte1 & DiagByte1Bits.StationNotReady) == 0) &&
                ((zbS.DiagByte1 & DiagByte1Bits.CfgFault) == 0) &&
                ((zbS.DiagByte1 & DiagByte1Bits.PrmFault) == 0) &&
                ((zbS.DiagByte2 & DiagByte2Bits.PrmReq) == 0))
                zbS.State = ZBusSlaveState.DataExchange;
            else
                zbS.State = ZBusSlaveState.WaitParameterization;

            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Sends the slave's QData output image and decodes the reply code. While DiagPending is
        /// set, a diagnostic read replaces the data exchange for that pass.
        /// </summary>
        private ZBusMasterStatus DoDataExchange(ZBusSlave zbS)//внутри этой функции нельзя изменять состояние модуля
        {
            //при наличии соответствующего флага проверяем диагностику
            if (zbS.DiagPending)
                return DoDiagPending(zbS);
            int status = -1;

            try
            {
                status = zbus.DataExchange(zbS.Address, zbS.QData);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }

            if (status != 0) return ZBusMasterStatus.ErrorTimeout;

            //проверяем ответ
            switch ((VarDef.ZBusACK)(zbus.RxFrame.FC & 0x0F))
            {
                case VarDef.ZBusACK.DL:
                    // The input length must equal the IData size computed by SetSlaveCfg. A
                    // mismatch returns ErrorUnknown, leaves IData unchanged and is not counted as
                    // a timeout.
                    if (zbus.RxFrame.DataLength != zbS.IData.Length)
                        return ZBusMasterStatus.ErrorUnknown;
                    if (zbus.RxFrame.DataLength > 0)
                        Buffer.BlockCopy(zbus.RxFrame.Data, 0, zbS.IData, 0,
                            zbus.RxFrame.DataLength);
                    break;
                case VarDef.ZBusACK.RR:
                case VarDef.ZBusACK.RS:
                    // These replies restart the setup sequence from parameterization on the next
                    // acyclic pass.
                    zbS.State = ZBusSlaveState.WaitParameterization;
                    break;
                case VarDef.ZBusACK.UE:
                    zbS.State = ZBusSlaveState.WaitParameterization;
                    break;
                case VarDef.ZBusACK.DH:
                    // The diagnostic read is not done here. It runs on the next cyclic pass,
                    // through DoDiagPending.
                    zbS.DiagPending = true;
                    break;
                default:
                    break;
            }

            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Applies the same fault test as DoPreDataExchange, inverted. Any fault bit sends the
        /// slave back to WaitParameterization, and a clean result leaves the state unchanged.
        /// </summary>
        private int ParseDiag(ZBusSlave zbS)
        {
            if (((zbS.DiagByte1 & DiagByte1Bits.StationNotReady) != 0) ||
                ((zbS.DiagByte1 & DiagByte1Bits.CfgFault) != 0) ||
                ((zbS.DiagByte1 & DiagByte1Bits.PrmFault) != 0) ||
                ((zbS.DiagByte2 & DiagByte2Bits.PrmReq) != 0))
                zbS.State = ZBusSlaveState.WaitParameterization;
            return 0;
        }

        /// <summary>
        /// DiagPending is cleared only after a successful read. A failed read returns ErrorTimeout,
        /// is counted, and is tried again on the next pass.
        /// </summary>
        private ZBusMasterStatus DoDiagPending(ZBusSlave zbS)
        {
            //запрашиваем диагностику
            if (GetDiag(zbS) != ZBusMasterStatus.OK) return ZBusMasterStatus.ErrorTimeout;
            //разбираем диагностику
            ParseDiag(zbS);
            zbS.DiagPending = false;
            return ZBusMasterStatus.OK;
        }

        /// <summary>
        /// OK resets the count. Each ErrorTimeout raises it until it reaches 3. The fourth timeout
        /// in a row marks the station non-existent and resets its state. The count stays at 3, so
        /// every later timeout marks it again. Any other code changes nothing.
        /// </summary>
        private void HandleTimeoutError(ZBusSlave zbS, ZBusMasterStatus errCode)
        {
            if (errCode == ZBusMasterStatus.OK)
            {
                zbS.TimeoutCnt = 0;
                return;
            }
            if (errCode == ZBusMasterStatus.ErrorTimeout)
            {
                if (zbS.TimeoutCnt >= 3)
                {
                    zbS.DiagByte1 |= DiagByte1Bits.StationNonExistent;
                    zbS.State = ZBusSlaveState.WaitParameterization;
                    return;
                }
                else
                    zbS.TimeoutCnt++;
            }
        }

        /// <summary>
        /// Stores the first six reply bytes as diagnostic bytes 1 to 6. Bytes 1 and 2 are masked
        /// first. DiagByte1 is overwritten as a whole, so a non-existent mark set earlier is
        /// replaced by the masked reply.
        /// </summary>
        private ZBusMasterStatus GetDiag(ZBusSlave zbS)
        {
            int status = -1;
            try
            {
                status = zbus.ReadDiagData(zbS.Address);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            //парсим команды диагностики
            zbS.DiagByte1 = (DiagByte1Bits)(zbus.RxFrame.Data[0] & 0xDE);
            zbS.DiagByte2 = (DiagByte2Bits)(zbus.RxFrame.Data[1] & 0x7F);
            zbS.DiagByte3 = (DiagByte3Bits)(zbus.RxFrame.Data[2] & 0xFF);
            zbS.DiagByte4 = (zbus.RxFrame.Data[3]);
            zbS.DiagByte5 = (zbus.RxFrame.Data[4]);
            zbS.DiagByte6 = (zbus.RxFrame.Data[5]);
            // Extended data is copied only when its expected length is nonzero and matches the
            // reply exactly. With ExtDiagDataLen 4 and DataLength 10, bytes 6 to 9 are copied.
            // Otherwise ExtDiagData keeps its old content.
            if ((zbS.ExtDiagDataLen > 0) &&
                (zbS.ExtDiagDataLen == (zbus.RxFrame.DataLength - 6)))
                Buffer.BlockCopy(zbus.RxFrame.Data, 6, zbS.ExtDiagData, 0,
                    zbS.ExtDiagDataLen);
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// A successful reply replaces zbS.Prm with a new array. An empty reply returns
        /// ErrorUnknown and leaves Prm unchanged.
        /// </summary>
        private ZBusMasterStatus GetPrm(ZBusSlave zbS)
        {
            int status = -1;
            try
            {
                status = zbus.GetPrm(zbS.Address);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            if (zbus.RxFrame.DataLength == 0) return ZBusMasterStatus.ErrorUnknown;
            zbS.Prm = new byte[zbus.RxFrame.DataLength];
            Buffer.BlockCopy(zbus.RxFrame.Data, 0, zbS.Prm, 0, zbus.RxFrame.DataLength);
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Same as GetPrm, but the reply goes into IOCfg.
        /// </summary>
        private ZBusMasterStatus GetCfg(ZBusSlave zbS)
        {
            int status = -1;
            try
            {
                status = zbus.GetCfg(zbS.Address);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            if (zbus.RxFrame.DataLength == 0) return ZBusMasterStatus.ErrorUnknown;
            zbS.IOCfg = new byte[zbus.RxFrame.DataLength];
            Buffer.BlockCopy(zbus.RxFrame.Data, 0, zbS.IOCfg, 0, zbus.RxFrame.DataLength);
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Only an exception sets the non-existent mark, and only an OK reply clears it. A nonzero
        /// status returns ErrorTimeout and leaves the mark as it was.
        /// </summary>
        private ZBusMasterStatus RequestFDLStatus(ZBusSlave zbS)
        {
            int status = -1;
            try
            {
                status = zbus.SendRequestFDLStatuswithReply(zbS.Address);
            }
            catch (Exception)
            {
                zbS.DiagByte1 |= DiagByte1Bits.StationNonExistent;
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            // Clears the StationNonExistent flag that the poll loop tests.
            zbS.DiagByte1 &= ~DiagByte1Bits.StationNonExistent;
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// The reply must be longer than 4 bytes. Its first 4 bytes are a header, and a set top bit
        /// in byte 0 means the slave refused the request. For example, DataLength 10 yields 6 data
        /// bytes copied from offset 4. Data stays null on every failure.
        /// </summary>
        private ZBusMasterStatus SlotServiceRead(ZBusSlave zbS,
            byte slotId, byte indexId, byte dataSize, out byte[] data)
        {
            int status = -1;
            data = null;
            try
            {
                status = zbus.SlotServiceRead(zbS.Address, slotId, indexId, dataSize);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            if (zbus.RxFrame.DataLength <= 4) return ZBusMasterStatus.ErrorUnknown;
            if ((zbus.RxFrame.Data[0] & 0x80) != 0) return ZBusMasterStatus.ErrorOperation;
            data = new byte[zbus.RxFrame.DataLength - 4];
            Buffer.BlockCopy(zbus.RxFrame.Data, 4, data, 0, zbus.RxFrame.DataLength - 4);
            return ZBusMasterStatus.OK;
        }
        /// <summary>
        /// Only the transport status is checked. The reply content is not examined.
        /// </summary>
        private ZBusMasterStatus SlotServiceWrite(ZBusSlave zbS,
            byte slotId, byte indexId, byte reqDataSize, byte[] data)
        {
            int status = -1;
            try
            {
                status = zbus.SlotServiceWrite(zbS.Address, slotId, indexId, reqDataSize, data);
            }
            catch (Exception)
            {
                return ZBusMasterStatus.ErrorTimeout;
            }
            if (status != 0) return ZBusMasterStatus.ErrorTimeout;
            return ZBusMasterStatus.OK;
        }
        #endregion

        #region Commands queue
        /// <summary>
        /// Carries one request to the worker and its outcome back. The event starts unsignaled, and
        /// Result starts at ErrorUnknown, which is what a caller reads if its wait runs out before
        /// the worker answers.
        /// </summary>
        private class ZBMCommand : IDisposable
        {
            public ZBMCommand(byte address, VarDef.ZBusCommand cmd)
            {
                Address = address;
                Cmd = cmd;
                MRE = new ManualResetEvent(false);
                Result = ZBusMasterStatus.ErrorUnknown;
            }
            public byte Address;
            public VarDef.ZBusCommand Cmd;
            public byte[] Params;
            public ManualResetEvent MRE;
            public ZBusMasterStatus Result;
            public byte[] ReqData;
            public byte[] ResData;

            #region IDisposable
            /// <summary>
            /// Closes the event. After this, a late Set from the worker throws
            /// ObjectDisposedException, which the worker catches.
            /// </summary>
            public void Dispose()
            {
                MRE.Close();
            }

            #endregion
        }
        private void EnqueueZBMCommand(ZBMCommand zbmCmd)
        {
            // The worker looks the slave up by address, so an address with no slot is refused here,
            // in the caller's thread, and not in the worker, which has no handler.
            if (zbmCmd.Address >= SlaveLiveList.Count) throw new ArgumentOutOfRangeException(nameof(zbmCmd.Address));
            zbmCmdQueue.Enqueue(zbmCmd);
        }

        #endregion

        #region Slave management

        /// <summary>
        /// Blocks for up to 5 seconds and ignores whether the wait succeeded, reading Result in
        /// either case. On success it returns a copy of the slave's Prm, so the caller's array is
        /// independent of the worker's.
        /// </summary>
        public ZBusMasterStatus GetSlavePrm(byte address, out byte[] prm)
        {
            prm = null;
            ZBMCommand command = new ZBMCommand(address, VarDef.ZBusCommand.GetPrm);
            this.EnqueueZBMCommand(command);
            command.MRE.WaitOne(5000);
            ZBusMasterStatus result = command.Result;
            command.Dispose();
            if ((result == ZBusMasterStatus.OK) && (this.SlaveLiveList[address].Prm != null))
            {
                prm = new byte[this.SlaveLiveList[address].Prm.Length];
                Buffer.BlockCopy(this.SlaveLiveList[address].Prm, 0, prm, 0, this.SlaveLiveList[address].Prm.Length);
            }
            return result;
        }
        /// <summary>
        /// Writes the record directly from the caller's thread and resets the state to PowerOn. If
        /// the slave is active, the worker then runs the diagnostic, parameterization and
        /// configuration steps again. A null prm throws at prm.Length.
        /// </summary>
        public bool SetSlavePrm(byte address, byte[] prm)
        {
            ZBusSlave zbS = this.SlaveLiveList[address];
            zbS.Prm = new byte[prm.Length];
            Buffer.BlockCopy(prm, 0, zbS.Prm, 0, prm.Length);
            zbS.State = ZBusSlaveState.PowerOn;
            return true;
        }

        /// <summary>
        /// Same request-and-wait pattern as GetSlavePrm, applied to the configuration block.
        /// </summary>
        public ZBusMasterStatus GetSlaveCfg(byte address, out byte[] cfg)
        {
            cfg = null;
            ZBMCommand command = new ZBMCommand(address, VarDef.ZBusCommand.GetCfg);
            this.EnqueueZBMCommand(command);
            command.MRE.WaitOne(5000);
            ZBusMasterStatus result = command.Result;
            command.Dispose();
            if ((result == ZBusMasterStatus.OK) && (this.SlaveLiveList[address].IOCfg != null))
            {
                cfg = new byte[this.SlaveLiveList[address].IOCfg.Length];
                Buffer.BlockCopy(this.SlaveLiveList[address].IOCfg, 0, cfg, 0, this.SlaveLiveList[address].IOCfg.Length);
            }
            return result;
        }
        /// <summary>
        /// Parses cfg as a count byte followed by that many little-endian 16-bit module words, and
        /// adds up input and output byte sizes. A module with both direction bits counts toward
        /// both. A cfg shorter than its count claims throws EndOfStreamException before anything is
        /// stored.
        /// </summary>
        public bool SetSlaveCfg(byte address, byte[] cfg)
        {
            ZBusSlave zbS = this.SlaveLiveList[address];
            int qDataSize = 0;
            int iDataSize = 0;
            using (MemoryStream ms = new MemoryStream(cfg))
            {
                using (BinaryReader r = new BinaryReader(ms))
                {
                    byte numberOfModules = r.ReadByte();
                    for (int i = 0; i < numberOfModules; i++)
                    {
                        ushort module = r.ReadUInt16();
                        ZBusIOMode ioMode = ZBusSlave.GetIOMode(module);
                        int dataSizeInBytes = ZBusSlave.GetDataSize(module);
                        if ((ioMode & ZBusIOMode.kIOModeIn) != 0)
                            iDataSize += dataSizeInBytes;
                        if ((ioMode & ZBusIOMode.kIOModeOut) != 0)
                            qDataSize += dataSizeInBytes;
                    }
                }
            }

            zbS.IOCfg = new byte[cfg.Length];
            Buffer.BlockCopy(cfg, 0, zbS.IOCfg, 0, cfg.Length);
            // New zeroed images replace the old ones, so any outputs written earlier are lost and
            // WriteSlaveOutputs must match the new sizes.
            zbS.QData = new byte[qDataSize];
            zbS.IData = new byte[iDataSize];

            // Moving back to PowerOn makes the worker send the new configuration through the setup
            // sequence.
            zbS.State = ZBusSlaveState.PowerOn;
            return true;
        }
        /// <summary>
        /// Returns a copy of the output image.
        /// </summary>
        public bool ReadSlaveOutputs(byte address, out byte[] qData)
        {
            qData = null;
            ZBusSlave zbS = this.SlaveLiveList[address];
            if (zbS.QData == null) return false;
            qData = new byte[zbS.QData.Length];
            Buffer.BlockCopy(zbS.QData, 0, qData, 0, zbS.QData.Length);
            return true;
        }
        /// <summary>
        /// The length must equal the QData size set by SetSlaveCfg. The bytes are copied into the
        /// existing array, which the worker sends on its next data exchange with that slave.
        /// </summary>
        public bool WriteSlaveOutputs(byte address, byte[] qData)
        {
            ZBusSlave zbS = this.SlaveLiveList[address];
            if ((zbS.QData == null) || (zbS.QData.Length != qData.Length)) return false;
            Buffer.BlockCopy(qData, 0, zbS.QData, 0, qData.Length);
            return true;
        }
        /// <summary>
        /// Returns a copy of the last input image received in DataExchange.
        /// </summary>
        public bool ReadSlaveInputs(byte address, out byte[] iData)
        {
            iData = null;
            ZBusSlave zbS = this.SlaveLiveList[address];
            if (zbS.IData == null) return false;
            iData = new byte[zbS.IData.Length];
            Buffer.BlockCopy(zbS.IData, 0, iData, 0, zbS.IData.Length);
            return true;
        }
        /// <summary>
        /// Six diagnostic bytes are followed by any extended data. With 4 extended bytes the result
        /// is 10 bytes long.
        /// </summary>
        public bool ReadSlaveDiag(byte address, out byte[] diag)
        {
            ZBusSlave zbS = this.SlaveLiveList[address];
            diag = new byte[6 + zbS.ExtDiagData.Length];
            diag[0] = (byte)zbS.DiagByte1;
            diag[1] = (byte)zbS.DiagByte2;
            diag[2] = (byte)zbS.DiagByte3;
            diag[3] = zbS.DiagByte4;
            diag[4] = zbS.DiagByte5;
            diag[5] = zbS.DiagByte6;
            if (zbS.ExtDiagData.Length > 0)
                Buffer.BlockCopy(zbS.ExtDiagData, 0, diag, 6, zbS.ExtDiagData.Length);

            return true;
        }
        #endregion

        #region SlotService
        /// <summary>
        /// Packs the sub-command, slot, index and size into Params for the worker. ResData is
        /// copied before Dispose, and data stays null unless Result is OK.
        /// </summary>
        public ZBusMasterStatus SlotServiceRead(byte address,
            byte slotId, byte indexId, byte dataSize, out byte[] data)
        {
            data = null;
            ZBMCommand command = new ZBMCommand(address, VarDef.ZBusCommand.SlotService);
            command.Params = new byte[]
                {(byte)SlotServiceCmd.Read, slotId, indexId, dataSize};
            this.EnqueueZBMCommand(command);
            command.MRE.WaitOne(5000);
            var result = command.Result;
            if ((result == ZBusMasterStatus.OK) && (command.ResData != null))
            {
                data = new byte[command.ResData.Length];
                Buffer.BlockCopy(command.ResData, 0, data, 0, command.ResData.Length);
            }
            command.Dispose();
            return result;
        }

        /// <summary>
        /// The size byte is taken from data.Length. The data is copied into the command, so the
        /// caller's array is not read again after enqueueing.
        /// </summary>
        public ZBusMasterStatus SlotServiceWrite(byte address, byte slotId,
            byte indexId, byte[] data)
        {
            ZBMCommand command = new ZBMCommand(address, VarDef.ZBusCommand.SlotService)
                { Params = new byte[4] };
            command.Params[0] = (byte)SlotServiceCmd.Write;
            command.Params[1] = slotId;
            command.Params[2] = indexId;
            command.Params[3] = (byte) data.Length;
            command.ReqData = new byte[data.Length];
            Buffer.BlockCopy(data, 0, command.ReqData, 0, data.Length);
            this.EnqueueZBMCommand(command);
            command.MRE.WaitOne(5000);
            var result = command.Result;
            command.Dispose();
            return result;
        }
        #endregion
        /// <summary>
        /// Runs on the worker thread, so bus traffic waits while the handlers run.
        /// </summary>
        private void OnSlaveLiveListChanged(ZBusMasterSlaveLiveListChangedEventArgs e)
        {
            SlaveLiveListChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Carries the master, so handlers can read its lists.
    /// </summary>
    public class ZBusMasterSlaveLiveListChangedEventArgs : EventArgs
    {
        public ZBusMasterSlaveLiveListChangedEventArgs(ZBusMaster zbM)
        {
            ZBusMaster = zbM;
        }

        public ZBusMaster ZBusMaster { get; }
    }
}
