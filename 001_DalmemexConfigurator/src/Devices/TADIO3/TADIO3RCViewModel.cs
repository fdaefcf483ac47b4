/*
 * Represents an eight-slot TADIO3 device in the configurator and converts its cell layout to and
 * from the device's byte formats. Initialize fills ComponentList with eight Undefined cells and
 * collects their channels' data points. Deserialize later replaces each cell whose stored type
 * differs, reads each cell's settings, and re-subscribes every channel. After that, channel config
 * requests and calibration steps reach ChannelPutConfig and ChannelCalibrate, which find the
 * channel's cell and channel index and send commands over shell.Connection. Serialize writes the
 * pending "New" settings and copies them into the current ones, ReadData pairs GetData with
 * SetData for live values, and the two ChangeCellType methods swap a slot's type after a
 * confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.CP;
using Dalmemex.Configurator.Devices.CellularDevice.Cell;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Modbus;


namespace Dalmemex.Configurator.Devices.TADIO3
{
    /// <summary>
    /// Первое дочернее подменю
    /// </summary>
    internal sealed class TADIO3RCViewModel : TADIO3BaseViewModel
    {
        /// <summary>
        /// Fixed slot count: Initialize and Deserialize loop over exactly this many cells, and
        /// Serialize writes it as the module count.
        /// </summary>
        private const byte MaxNumberOfCells = 8;
        private const byte MaxNumberOfChannelsInCell = 4;

        /// <summary>
        /// Created at the end of Initialize, only after ComponentList holds all eight cells,
        /// because the node is built from this view model.
        /// </summary>
        private TADIO3RCRootNode tadio3rcRootNode;
        public TADIO3RCRootNode TADIO3RCRootNode
        {
            get
            {
                return tadio3rcRootNode;
            }
        }

        #region WaitMessage_Property
        /// <summary>
        /// Single fixed entry, exposed as a plain IEnumerable for binding.
        /// </summary>
        private List<string> _WaitMessage = new List<string> { "Please Wait..." };
        public System.Collections.IEnumerable WaitMessage { get { return _WaitMessage; } }
        #endregion WaitMessage_Property

        #region CellType_Property
        /// <summary>
        /// Maps each cell type named here to its display text; Undefined is the value every slot
        /// starts with in Initialize.
        /// </summary>
        public Dictionary<CellType, string> CellTypeCollection { get; } = new Dictionary<CellType, string>
        {
            { CellType.Undefined, "Свободно"},
            { CellType.AI4, "AI4"},
            { CellType.AO4, "AO4"},
            { CellType.DI5, "DI5"},
            { CellType.DO6, "DO6"},
            { CellType.FI3, "FI3"}
        };
        #endregion

        /// <summary>
        /// Always 8, the same constant that sizes ComponentList.
        /// </summary>
        public override byte CellsAmount
        {
            get { return MaxNumberOfCells; }
        }

        #region CurrentCellType_Property
        /// <summary>
        /// Set from the selected cell's type in the SelectedItem setter; ChangeCellType() compares
        /// NewCellType against it and does nothing while they match.
        /// </summary>
        private CellType currentCellType;
        public CellType CurrentCellType
        {
            get { return currentCellType; }
            set
            {
                Set(ref currentCellType, value);
            }
        }
        #endregion

        #region NewCellType_Property
        /// <summary>
        /// Starts equal to CurrentCellType whenever a cell is selected, so a device command is only
        /// sent after this is edited to a different type.
        /// </summary>
        private CellType newCellType;
        public CellType NewCellType
        {
            get { return newCellType; }
            set
            {
                Set(ref newCellType, value);
            }
        }
        #endregion

        #region ComponentList
        /// <summary>
        /// Filled by SubscribeChannels with every channel that implements ICalibratable; cleared in
        /// Deserialize and pruned when ChangeCellType replaces a cell.
        /// </summary>
        public ObservableCollection<Common.ICalibratable> Calibratables { get; } = new ObservableCollection<Common.ICalibratable>();
        #endregion ComponentList

        #region Calibration
        /// <summary>
        /// Holds each cell that has at least one calibratable channel, added once per cell by
        /// SubscribeChannels.
        /// </summary>
        public ObservableCollection<CellBaseViewModel> CalibratableCells { get; } = new ObservableCollection<CellBaseViewModel>();

        #endregion Channel_Calibrate


        #region SelectedItem_Property
        public override object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Set returns true only on an actual change, so selecting the same object again
                // does not reset NewCellType or CanChangeCellType.
                if (Set(ref selectedItem, value))
                {
                    CellBaseViewModel component = selectedItem as CellBaseViewModel;
                    if (component != null)
                    {
                        NewCellType = component.CellType;
                        CurrentCellType = component.CellType;
                        // In online access an FI3 cell cannot change type; any other cell can, and
                        // offline every cell can.
                        if (shell.Mode == ConfiguratorMode.OnlineAccess)
                        {
                            CanChangeCellType = CurrentCellType != CellType.FI3;
                        }
                        else
                        {
                            CanChangeCellType = true;
                        }
                    }
                    else
                    {
                        // A selection that is not a cell, including null, disables the type
                        // change.
                        CanChangeCellType = false;
                    }
                }
            }
        }
        #endregion Selected_Properties

        #region CanChangeCellType
        /// <summary>
        /// False until a cell is selected through SelectedItem.
        /// </summary>
        private bool canChangeCellType = false;
        public bool CanChangeCellType
        {
            get { return canChangeCellType; }
            set { Set(ref canChangeCellType, value); }
        }
        #endregion CanClickChangeCell

        public TADIO3RCViewModel()
        {
            // Builds the eight default cells and the root node before any views are loaded.
            Initialize();
        }

        /// <summary>
        /// ViewId keys are not in menu order: each Load*Views method picks a view name by looking
        /// up its first item's ViewId, so every id used there must appear here or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>{
            {0, "Config.General"},
            {1, "Config.Cells"},
            {2, "Config.Diagnostics"},
            {7, "Config.AssignCells"},
            {8, "Config.Calibration"},
            {3, "Config.FactoryReset"},
            {4, "Design.General"},
            {5, "Design.Cells"},
            {9, "Debugging.Cells"},
            {6, "Debugging.Diagnostics"},
        };

        /// <summary>
        /// Загрузка панели конфигурирования
        /// </summary>
        protected override void LoadConfigViews()
        {
            // Clearing first makes each load replace the whole tree instead of appending to the
            // previous mode's items.
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            OptionExplorerItems.Add(new OptionExplorerItem("Ячейки ВВ", 1));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 2));

            // The "Функции" group reuses ViewId 7, the same id as its first child, so selecting
            // the group or "Назначить ячейки" both resolve to "Config.AssignCells".
            if (shell.AdvancedMode)
            {
                OptionExplorerItem functions = new OptionExplorerItem("Функции", 7);
                functions.IsExpanded = true;
                functions.AddChild(new OptionExplorerItem("Назначить ячейки", 7));
                functions.AddChild(new OptionExplorerItem("Калибровка", 8));
                functions.AddChild(new OptionExplorerItem("Сброс до зав.", 3));
                OptionExplorerItems.Add(functions);
            }

            // The first item is always "Общие" with id 0, so the config panel opens on
            // "Config.General" and that item is marked selected.
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Загрузка экранного проекта
        /// </summary>
        protected override void LoadDesignViews()
        {
            // Design mode shows only the general and cells views, ids 4 and 5.
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 4));
            OptionExplorerItems.Add(new OptionExplorerItem("Ячейки ВВ", 5));

            // Opens on id 4, "Design.General".
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Загрузка панели отладки
        /// </summary>
        protected override void LoadDebugViews()
        {
            // Debug mode lists the cells view first, so it opens on id 9, "Debugging.Cells",
            // rather than diagnostics.
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Ячейки ВВ", 9));
            OptionExplorerItems.Add(new OptionExplorerItem("Диагностика", 6));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Инициализация массива ячеек, подписка события обновления (т.е. события ParameterChanged)
        /// для каждой ячейки, создание TADIO3RCRootNode
        /// </summary>
        private void Initialize()
        {
            // type is set before the loop because Create receives Type for every cell, and Name is
            // derived from it.
            type = DeviceType.TADIO3;
            Name = DeviceTypeHelper.ToString(type);
            for (byte i = 0; i < MaxNumberOfCells; i++)
            {
                // Slot number i is passed to Create, so cell i sits at ComponentList index i;
                // later code relies on that index as the slot sent to the device.
                CellBaseViewModel cell = CellBaseViewModel.Create(CellType.Undefined, i, 0, Type, true);
                // Each cell's ParameterChanged is routed to the base handler; Deserialize and
                // ChangeCellType move this subscription to any replacement cell.
                cell.ParameterChanged += new EventHandler(Component_ParameterChanged);
                ComponentList.Add(cell);//Undefined по-умолчанию
            }

            // Data points are gathered after all cells exist, in slot order and then channel
            // order.
            foreach (CellBaseViewModel cell in ComponentList)
            {
                foreach (var channel in cell.ChannelList)
                {
                    DataPointList.Add(channel.DataPoint);
                }
            }
            tadio3rcRootNode = new TADIO3RCRootNode(this);
        }

        /// <summary>
        /// Чтение конфигурации из устройства
        /// </summary>
        /// <returns></returns>
        public override bool ReadData()
        {
            // A ModbusException is swallowed and reported as Alert with false; any other exception
            // is rethrown and leaves OnlineStatus unchanged.
            IConnection connection = shell.Connection;
            try
            {
                byte[] request = GetData();// возвращает наборы байтов всех ячеек, которые затем будут отправлены
                // The concatenated request of all cells is exchanged in one call, and the reply
                // goes straight to SetData.
                byte[] data = connection.ExchData(Address, request);
                SetData(data);// установка распарсенных данных
                OnlineStatus = OnlineStatusCode.Ok;
                return true;
            }
            catch (ModbusException)
            {
            }
            catch (Exception)
            {
                throw;
            }

            OnlineStatus = OnlineStatusCode.Alert;
            return false;
        }

        /// <summary>
        /// Выбор данных из ячеек всевозможных типов(AI4, AO4, DI5, FI3 и т.д.)
        /// </summary>
        public override byte[] GetData()
        {
            // Concatenates each cell's request bytes in slot order; a cell returning null adds
            // nothing, so if every cell returns null the result is an empty array.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    foreach (CellBaseViewModel component in ComponentList)
                    {
                        byte[] cellData = component.GetData();
                        if (cellData != null)
                        {
                            writer.Write(cellData);
                        }
                    }
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Распарсинг данных на конкретные свойства.
        /// Пропускаются первые 7 байт(2-WDogTime, 2-DetectNoPowerSourse, 2-OffsetOfChannelList, 1-PresenceMcd)
        /// И все в результате складывается в ComponentList и заполняет массив ячеек свойствами
        /// </summary>
        /// <param name="data">Данные после чтения устройства</param>
        public override void SetData(byte[] data)
        {
            // Any exception from the stream, the reads or a cell's SetData, including null data,
            // is replaced by a generic Exception with a fixed message; the original exception is
            // dropped.
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        reader.ReadBytes(7);//Пропуск байтов(2-WDogTime, 2-DetectNoPowerSourse, 2-OffsetOfChannelList, 1-PresenceMcd)
                        // Bytes per cell after the 7-byte header: AI4 2, DI5 1, FI3 16, while DO6,
                        // AO4 and Undefined take none. With slots AI4, DI5, FI3 and five
                        // Undefined, the reply uses 7 + 2 + 1 + 16 = 26 bytes. These sizes match
                        // the input offset steps in GetISaGRAFCompatConfig.
                        foreach (CellBaseViewModel cell in ComponentList)
                        {
                            if (cell.CellType == CellType.AI4)
                            {
                                cell.SetData(reader.ReadBytes(2));
                            }
                            else if (cell.CellType == CellType.DI5)
                            {
                                cell.SetData(reader.ReadBytes(1));
                            }
                            else if (cell.CellType == CellType.DO6)
                            {
                            }
                            else if (cell.CellType == CellType.FI3)
                            {
                                cell.SetData(reader.ReadBytes(16));
                            }
                            else if (cell.CellType == CellType.AO4)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Входные данные не соответствуют ранее принятой конфигурации");
            }
        }

        /// <summary>
        /// Сбор конфигурации для записи в ТАДИО при каждой отправке(любизый PUT CONFIG),
        /// </summary>
        /// <returns>Созданный набор байт для отправки</returns>
        public override byte[] Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Per-type increments: AI4 4, DI5 5, DO6 5, FI3 3, AO4 5, Undefined 1. With
                    // all eight slots Undefined the value is 2 + 8 = 10; with one AI4 and seven
                    // Undefined it is 2 + 4 + 7 = 13.
                    ushort currentOffset = 2; //Данные с 0x08 по 0x0F(OffsetOfChannelTable - m_UsefulOutputParamLen)
                    foreach (CellBaseViewModel component in ComponentList)
                    {
                        if (component.CellType == CellType.AI4)// для каждой ячейки сколько байтов будем отправлять
                            currentOffset += 4;
                        else if (component.CellType == CellType.DI5)
                            currentOffset += 5;
                        else if (component.CellType == CellType.DO6)
                            currentOffset += 5;
                        else if (component.CellType == CellType.FI3)
                            currentOffset += 3;
                        else if (component.CellType == CellType.AO4)
                            currentOffset += 5;
                        else if (component.CellType == CellType.Undefined)
                            currentOffset += 1;
                    }

                    // Header written next: ushort device type, flag byte, ushort watchdog, ushort,
                    // 5 reserved bytes, then the ushort offset computed above.
                    writer.Write((ushort)Type);

                    // Flags are fixed; the watchdog and the following ushort are also constant
                    // apart from WDogTime.
                    byte tDIO3Flags = 4;  // TestSupport
                    tDIO3Flags |= 8;      // RSHardwareLine
                    writer.Write(tDIO3Flags);

                    // WDogTime goes out divided by 10, so a value of 1000 is sent as 100.
                    writer.Write((ushort)(WDogTime / 10));
                    writer.Write((ushort)11);// DetectNoPowerSource
                    writer.Write(new byte[5]);//reservedByte
                    writer.Write(currentOffset);//Записывается оффсет данных с 08 по 0F 

                    // Each cell's record starts with its type byte and is followed by its
                    // settings; Deserialize reads the records back in the same order and field
                    // sizes.
                    foreach (CellBaseViewModel component in ComponentList)// отсылаем каждую ячейку отдельно
                    {
                        if (component.CellType == CellType.AI4)
                        {
                            // For AI4 only channel 0 carries the signal settings, so a single pair
                            // of signal bytes is written for the whole cell.
                            CellAI4ViewModel cell = component as CellAI4ViewModel;
                            ChannelAI4ViewModel channel = cell.ChannelList[0] as ChannelAI4ViewModel;
                            writer.Write((byte)CellType.AI4);       // Тип ячейки
                            writer.Write(cell.FilterTypeNew);
                            writer.Write((byte)channel.SignalTypeNew);
                            writer.Write(channel.SignalConTypeNew);
                            // Serialize also commits the pending values: after writing, each
                            // current property is set to its "New" counterpart, so the model shows
                            // the written configuration as the current one.
                            cell.FilterType = cell.FilterTypeNew;
                            channel.SignalType = channel.SignalTypeNew;
                            channel.SignalConType = channel.SignalConTypeNew;
                        }
                        else if (component.CellType == CellType.DI5)
                        {
                            // DI5 writes one MinimumDurationNew per channel after the type byte,
                            // so its record length follows the channel count.
                            CellDI5ViewModel cell = component as CellDI5ViewModel;
                            writer.Write((byte)CellType.DI5);
                            foreach (ChannelDIViewModel channel in cell.ChannelList)
                            {
                                writer.Write(channel.MinimumDurationNew);
                                channel.MinimumDuration = channel.MinimumDurationNew;
                            }
                        }
                        else if (component.CellType == CellType.DO6)
                        {
                            // DO6 writes one TimeoutBehaviorNew per channel, likewise committing
                            // each value.
                            CellDO6ViewModel cell = component as CellDO6ViewModel;
                            writer.Write((byte)CellType.DO6);
                            foreach (ChannelDOViewModel channel in cell.ChannelList)
                            {
                                writer.Write(channel.TimeoutBehaviorNew);
                                channel.TimeoutBehavior = channel.TimeoutBehaviorNew;
                            }
                        }
                        else if (component.CellType == CellType.FI3)
                        {
                            // FI3 keeps mode and signal type on the cell itself rather than on its
                            // channels.
                            CellFI3ViewModel cell = component as CellFI3ViewModel;
                            writer.Write((byte)CellType.FI3);
                            writer.Write(cell.ModeNew);
                            writer.Write(cell.SignalTypeNew);
                            cell.Mode = cell.ModeNew;
                            cell.SignalType = cell.SignalTypeNew;
                        }
                        else if (component.CellType == CellType.AO4)
                        {
                            // AO4 writes two bytes per channel: the signal type and a zero that
                            // Deserialize skips.
                            CellAO4ViewModel cell = component as CellAO4ViewModel;
                            writer.Write((byte)CellType.AO4);
                            foreach (ChannelAOViewModel channel in cell.ChannelList)
                            {
                                writer.Write((byte)channel.SignalTypeNew);
                                writer.Write((byte)0);          // Reserved
                                channel.SignalType = channel.SignalTypeNew;
                            }
                        }
                        else if (component.CellType == CellType.Undefined)
                        {
                            // An Undefined slot is just its type byte, with nothing for
                            // Deserialize to read after it.
                            writer.Write((byte)CellType.Undefined);
                        }
                    }
                    // Module count is fixed at 8 and is followed by one ushort descriptor per cell
                    // in slot order. Deserialize reads this count back and fills modules with that
                    // many values.
                    writer.Write(MaxNumberOfCells);
                    // One fixed ushort per cell type, in slot order, follows the module count; the
                    // values are constants chosen only by the type and do not depend on any
                    // settings.
                    foreach (CellBaseViewModel component in ComponentList)// отсылаем каждую ячейку отдельно
                    {
                        if (component.CellType == CellType.AI4)              
                            writer.Write((ushort)0x4003);//0x4000|0x0003
                        else if (component.CellType == CellType.DI5)        
                            writer.Write((ushort)0x4301);//0x4000|0x0301
                        else if (component.CellType == CellType.DO6)        
                            writer.Write((ushort)0x8301);//0x8000|0x0301
                        else if (component.CellType == CellType.FI3)        
                            writer.Write((ushort)0x4304);//0x4000|0x0304
                        else if (component.CellType == CellType.AO4)        
                            writer.Write((ushort)0x8103);//0x8000|0x0103
                        else if (component.CellType == CellType.Undefined)    
                            writer.Write((ushort)0x4000);//0x4000
                    }
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Принимает байты, которые отправляются в ТАДИО
        /// </summary>
        /// <returns>Набор байтов для консоли-передачи</returns>
        public override byte[] GetISaGRAFCompatConfig()
        {
            // Layout: a count byte, one type byte per slot, then one ushort offset per slot.
            // Inputs and outputs keep separate running offsets that start at 0.
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write((byte)ComponentList.Count);            // 0x3D - Количество модулей (всегда 8)
                    foreach (CellBaseViewModel component in ComponentList)
                    {
                        writer.Write((byte)component.CellType);         // 0x3E - Ячейки с 1 до 8
                    }
                    // Worked example with slots AI4, DI5, DO6, FI3, AO4 and three Undefined: AI4
                    // gets input 0, DI5 input 2, DO6 output 0, FI3 input 3, AO4 output 1, and each
                    // Undefined slot gets 0. The input total ends at 19 and the output total at 5.
                    ushort currentInputOffset = 0;
                    ushort currentOutputOffset = 0;

                    foreach (CellBaseViewModel cell in ComponentList)
                    {
                        if (cell.CellType == CellType.AI4)
                        {
                            writer.Write(currentInputOffset);
                            currentInputOffset += 2;
                        }
                        else if (cell.CellType == CellType.DI5)
                        {
                            writer.Write(currentInputOffset);
                            currentInputOffset += 1;
                        }
                        else if (cell.CellType == CellType.DO6)
                        {
                            writer.Write(currentOutputOffset);
                            currentOutputOffset += 1;
                        }
                        else if (cell.CellType == CellType.FI3)
                        {
                            writer.Write(currentInputOffset);
                            currentInputOffset += 16;
                        }
                        else if (cell.CellType == CellType.AO4)
                        {
                            writer.Write(currentOutputOffset);
                            currentOutputOffset += 4;
                        }
                        else if (cell.CellType == CellType.Undefined)
                        {
                            // Free slots take no input or output space and do not advance either
                            // offset.
                            writer.Write((ushort)0x0000);
                        }
                    }
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Копирование информации в массивы и инициализация ячеек
        /// </summary>
        /// <param name="data">Набор байтов устройства</param>
        public override void Deserialize(byte[] data)
        {
            // The base class reads its part first; this method then reads the cell records from
            // the same buffer.
            base.Deserialize(data);

            // Handlers are detached from every current channel first because cells with unchanged
            // type keep their channel objects and SubscribeChannels adds handlers with +=. Without
            // this, each Deserialize would attach one more handler and a single channel request
            // would reach the device several times.
            foreach (CellBaseViewModel cell in ComponentList)
            {
                foreach (ChannelBaseViewModel ch in cell.ChannelList)
                {
                    ch.PutChannelConfigEvent -= ChannelPutChannelConfigEventHandler;

                    ICalibratable calibratableChannel = ch as ICalibratable;
                    if (calibratableChannel != null)
                    {
                        calibratableChannel.CalibrateOffsetEvent -= ChannelCalibrateOffsetEventHandler;
                        calibratableChannel.CalibrateGainEvent -= ChannelCalibrateGainEventHandler;
                    }
                }
            }

            // Also detaches through Calibratables; -= with a handler that is not attached does
            // nothing, so a channel found in both lists is not a problem.
            foreach (ICalibratable calibratable in Calibratables)
            {
                calibratable.CalibrateOffsetEvent -= ChannelCalibrateOffsetEventHandler;
                calibratable.CalibrateGainEvent -= ChannelCalibrateGainEventHandler;
            }
            // Both lists are emptied here because SubscribeChannels rebuilds them from the final
            // cells below.
            Calibratables.Clear();
            CalibratableCells.Clear();

            // Counts in step with i, so each record updates the cell in the matching slot.
            int index = 0;
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // Skips the common device block and one ushort so the reader lands on the
                    // first cell's type byte.
                    reader.ReadBytes(Marshal.SizeOf(typeof(CPDeviceConfigStandart)));
                    reader.ReadUInt16();
                    for (byte i = 0; i < MaxNumberOfCells; i++)
                    {
                        // A byte that is not a defined CellType value leaves the slot as
                        // Undefined, and then no further bytes are read for that slot.
                        byte cellType = reader.ReadByte();
                        CellType type = CellType.Undefined;                  //Свободная ячейка
                        if (Enum.IsDefined(typeof(CellType), cellType))      //Если битовые маски определены в Enum
                        {
                            type = (CellType)cellType;
                        }

                        CellBaseViewModel cell = ComponentList[index] as CellBaseViewModel;

                        // A cell is rebuilt only when its type changed, so an unchanged cell keeps
                        // its object and channels; the replacement gets slot number i and takes
                        // over the ParameterChanged subscription.
                        if (cell.CellType != type)                    // меняем тип ячейки
                        {
                            cell.ParameterChanged -= Component_ParameterChanged;
                            cell = CellBaseViewModel.Create(type, i, 0, this.Type, true);
                            cell.ParameterChanged += Component_ParameterChanged;
                        }
                        ComponentList[index] = cell;
                        index++;

                        // Field reads mirror Serialize: AI4 reads 3 bytes, DI5 and DO6 read one
                        // byte per channel, FI3 reads 2, and AO4 reads 2 per channel, skipping the
                        // second.
                        if (cell.CellType == CellType.AI4)
                        {
                            CellAI4ViewModel newCell = cell as CellAI4ViewModel;
                            ChannelAI4ViewModel channel = newCell.ChannelList[0] as ChannelAI4ViewModel;
                            // Deserialize sets the current properties only; the "New" values that
                            // Serialize writes are not set here.
                            newCell.FilterType = reader.ReadByte();
                            channel.SignalType = (MeasuringRange)reader.ReadByte();
                            channel.SignalConType = reader.ReadByte();
                        }
                        else if (cell.CellType == CellType.DI5)
                        {
                            CellDI5ViewModel newCell = cell as CellDI5ViewModel;
                            foreach (ChannelDIViewModel channel in newCell.ChannelList)
                            {
                                channel.MinimumDuration = reader.ReadByte();
                            }
                        }
                        else if (cell.CellType == CellType.DO6)
                        {
                            CellDO6ViewModel newCell = cell as CellDO6ViewModel;
                            foreach (ChannelDOViewModel channel in newCell.ChannelList)
                            {
                                channel.TimeoutBehavior = reader.ReadByte();
                            }
                        }
                        else if (cell.CellType == CellType.FI3)
                        {
                            CellFI3ViewModel newCell = cell as CellFI3ViewModel;
                            newCell.Mode = reader.ReadByte();
                            newCell.SignalType = reader.ReadByte();
                        }
                        else if (cell.CellType == CellType.AO4)
                        {
                            CellAO4ViewModel newCell = cell as CellAO4ViewModel;
                            foreach (ChannelAOViewModel channel in newCell.ChannelList)
                            {
                                channel.SignalType = (MeasuringRange)reader.ReadByte();
                                reader.ReadByte();  // Reserved
                            }
                        }
                        else if (cell.CellType == CellType.Undefined)
                        {
                            // Undefined is the last branch, so this continue only ends the
                            // iteration early; no bytes follow an Undefined type byte.
                            continue;
                        }
                    }
                    // Reads the module count that Serialize wrote and then that many ushort
                    // descriptors; a count of 0 leaves modules empty.
                    byte modCount = reader.ReadByte();
                    modules.Clear();
                    for (int i = 0; i < modCount; i++)
                    {
                        modules.Add(reader.ReadUInt16());
                    }
                }
            }


            // Re-attaches handlers to the final set of cells and refills Calibratables and
            // CalibratableCells.
            foreach (CellBaseViewModel cell in ComponentList)
            {
                SubscribeChannels(cell);
            }

            // Rebuilt because replaced cells bring new channel objects and data points.
            DataPointList.Clear();
            foreach (CellBaseViewModel cell in ComponentList)
            {
                foreach (var channel in cell.ChannelList)
                {
                    DataPointList.Add(channel.DataPoint);
                }
            }
        }

        /// <summary>
        /// Finds which slot and channel hold the sender by searching ComponentList. If the channel
        /// is not found, nothing is sent and the result is false. AO4 and AI4 cells build their own
        /// commands per step; any other cell type gets a 5-byte command.
        /// </summary>
        private bool ChannelCalibrate(object channel, CalibrationType clbType)
        {
            string res = "Error";
            int cellIndex = -1;
            int channelIndex = -1;


            foreach (object component in ComponentList)
            {
                CellBaseViewModel cell = component as CellBaseViewModel;
                if (cell != null && cell.ChannelList.Contains(channel))
                {
                    cellIndex = ComponentList.IndexOf(cell);
                    channelIndex = cell.ChannelList.IndexOf(channel as ChannelBaseViewModel);
                    break;
                }
            }

            // Every command begins with the slot index and the channel index.
            if (cellIndex != -1 && channelIndex != -1)
            {
                byte[] clbData = null;
                CellAO4ViewModel cell = ComponentList[cellIndex] as CellAO4ViewModel;
                if (cell != null)
                {
                    // For AO4 the start and stop steps send 3 bytes: slot, channel and the
                    // CalibrationType value. A step not listed here leaves clbData null, so the
                    // method returns false without sending.
                    if (clbType == CalibrationType.Start0)
                    {
                        clbData = new byte[3];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                    }
                    else if (clbType == CalibrationType.Finish0)
                    {
                        // The finish steps append the channel's RecValue scaled by 1000/100, so 20
                        // becomes 200, as the bytes BitConverter produces after the three header
                        // bytes.
                        byte[] val = BitConverter.GetBytes((cell.ChannelList[channelIndex] as ChannelAOViewModel).RecValue / 100f * 1000f);
                        clbData = new byte[3 + val.Length];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                        Buffer.BlockCopy(val, 0, clbData, 3, val.Length);
                    }
                    else if (clbType == CalibrationType.Start100)
                    {
                        clbData = new byte[3];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                    }
                    else if (clbType == CalibrationType.Finish100)
                    {
                        byte[] val = BitConverter.GetBytes((cell.ChannelList[channelIndex] as ChannelAOViewModel).RecValue / 100f * 1000f);
                        clbData = new byte[3 + val.Length];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                        Buffer.BlockCopy(val, 0, clbData, 3, val.Length);
                    }
                    else if (clbType == CalibrationType.Stop)
                    {
                        clbData = new byte[3];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                    }
                }
                else
                {
                    CellAI4ViewModel cellAI4 = ComponentList[cellIndex] as CellAI4ViewModel;
                    if (cellAI4 != null)
                    {
                        IConnection connection = shell.Connection;

                        // For AI4, the start and stop steps write the configuration and read it
                        // back instead of sending a calibration command; Start100 needs nothing.
                        // clbData stays null for those steps, so no SetCalibr is sent for them.
                        if (clbType == CalibrationType.Start0)
                        {
                            if (WriteConfigToDevice(connection)) res = "OK";
                            ReadConfigFromDevice(connection);
                        }
                        else if (clbType == CalibrationType.Finish0)
                        {
                            // For AI4 the third byte is 0 for the zero point and 1 for the
                            // full-scale point, not the CalibrationType value.
                            clbData = new byte[3];
                            clbData[0] = (byte)cellIndex;
                            clbData[1] = (byte)channelIndex;
                            clbData[2] = 0x00;
                        }
                        else if (clbType == CalibrationType.Start100)
                        {
                            res = "OK";
                        }
                        else if (clbType == CalibrationType.Finish100)
                        {
                            clbData = new byte[3];
                            clbData[0] = (byte)cellIndex;
                            clbData[1] = (byte)channelIndex;
                            clbData[2] = 0x01;
                        }
                        else if (clbType == CalibrationType.Stop)
                        {
                            // Вернуть конфигурацию под управление панели отладки
                            if (WriteConfigToDevice(connection)) res = "OK";
                            ReadConfigFromDevice(connection);
                        }
                    }
                    else
                    {
                        // The two bytes after slot, channel and type stay zero.
                        clbData = new byte[5];
                        clbData[0] = (byte)cellIndex;
                        clbData[1] = (byte)channelIndex;
                        clbData[2] = (byte)clbType;
                    }
                }
                // Steps that only wrote or read configuration return here without sending a
                // command.
                if (clbData == null)
                    return res.Equals("OK");
                try
                {
                    // A ModbusException leaves res as "Error", so the method returns false instead
                    // of throwing.
                    shell.Connection.SetCalibr(shell.Connection.ModbusAddress, clbData);
                    res = "OK";
                }
                catch (ModbusException)
                {
                }
            }
            // The device's answer: false after a Modbus failure.
            return res.Equals("OK");
        }

        /// <summary>
        /// Prefixes the channel's config bytes with its slot and channel index and sends them in
        /// one call. For example, cfg {5, 16} for channel 1 in slot 3 becomes {3, 1, 5, 16}.
        /// Returns false when the channel is not found or a ModbusException occurs.
        /// </summary>
        private bool ChannelPutConfig(object channel, byte[] cfg)
        {
            string res = "Error";
            int cellIndex = -1;
            int channelIndex = -1;

            foreach (object component in ComponentList)
            {
                CellBaseViewModel cell = component as CellBaseViewModel;
                if (cell != null && cell.ChannelList.Contains(channel))
                {
                    cellIndex = ComponentList.IndexOf(cell);
                    channelIndex = cell.ChannelList.IndexOf(channel as ChannelBaseViewModel);
                    break;
                }
            }

            if (cellIndex != -1 && channelIndex != -1)
            {
                byte[] putCellData = new byte[2 + cfg.Length];
                putCellData[0] = (byte)cellIndex;
                putCellData[1] = (byte)channelIndex;
                Buffer.BlockCopy(cfg, 0, putCellData, 2, cfg.Length);
                try
                {
                    shell.Connection.PutChannelConfig(shell.Connection.ModbusAddress, putCellData);
                    res = "OK";
                }
                catch (ModbusException)
                {
                }
            }
            return res.Equals("OK");
        }

        /// <summary>
        /// Обработчик событий запроса внесения изменений в конфигурацию ячейки.
        /// </summary>
        /// <param name="sender">Ячейка обратившийся с запросом</param>
        /// <param name="e">Обертка параметров ячейки и результата проверки</param>
        private void ChannelPutChannelConfigEventHandler(object sender, PutChannelConfigEventArgs e)
        {
            // The channel that raised the request learns the outcome through e.Result.
            e.Result = ChannelPutConfig(sender, e.Config);
        }

        private void ChannelCalibrateOffsetEventHandler(object sender, CalibrateEventArgs e)
        {
            // Offset and gain requests share ChannelCalibrate; the step is taken from
            // e.Action.CalibrationType.
            e.Result = ChannelCalibrate(sender, e.Action.CalibrationType);
        }

        private void ChannelCalibrateGainEventHandler(object sender, CalibrateEventArgs e)
        {
            e.Result = ChannelCalibrate(sender, e.Action.CalibrationType);
        }

        /// <summary>
        /// Matches with Equals and returns the first hit. When nothing matches it returns false and
        /// leaves index at 0.
        /// </summary>
        private bool GetCellIndex(object component, out int index)
        {
            index = 0;
            for (int i = 0; i < ComponentList.Count; i++)
            {
                if (ComponentList[i].Equals(component))
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Метод выбора типа ячейки
        /// </summary>
        public void ChangeCellType()
        {
            // Sends the new type of the selected slot to the device and then re-reads the
            // configuration, rather than replacing the cell locally.
            string res = "Error";

            // NewCellType equals CurrentCellType until it is edited after selection, so no dialog
            // or command happens without an edit.
            if (NewCellType.Equals(CurrentCellType)) { return; }

            int cellIndex;

            if (GetCellIndex(SelectedItem, out cellIndex))
            {
                if (MessageBox.Show("Внимание!\nНастройки и калибровки ячейки будут сброшены.\nПродолжить?", "Изменение типа ячейки", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                try
                {
                    byte[] newCellByteType = new byte[] { (byte)NewCellType };  // Тип новой ячейки
                    // The command carries the slot index, 0, and a one-byte payload with the new
                    // type.
                    shell.Connection.PutCellConfig(shell.Connection.ModbusAddress, (byte)cellIndex, 0, newCellByteType);
                    res = "OK";
                }
                catch (ModbusException)
                {
                }
            }
            // When SelectedItem is not in ComponentList, cellIndex stays 0 from GetCellIndex, so
            // the log names slot 0's cell and res stays "Error".
            CellBaseViewModel cell = ComponentList[cellIndex] as CellBaseViewModel;
            shell.Logger.Info("Ячейка №" + cell.CellNum + ": Назначение типа ячейки => " + res);

            // Runs after every attempt that got past the dialog, whether the command succeeded or
            // failed; cancelling returns before this.
            ReadConfigFromDevice(shell.Connection);
        }
        public void Test()
        {

        }
        /// <summary>
        /// Hands the cell's channel configs and calibration steps to the device, and lists the
        /// calibratable channels and their cell.
        /// </summary>
        private void SubscribeChannels(CellBaseViewModel cell)
        {
            foreach (ChannelBaseViewModel ch in cell.ChannelList)
            {
                ch.PutChannelConfigEvent += ChannelPutChannelConfigEventHandler;

                ICalibratable calibratableChannel = ch as ICalibratable;
                if (calibratableChannel != null)
                {
                    calibratableChannel.CalibrateOffsetEvent += ChannelCalibrateOffsetEventHandler;
                    calibratableChannel.CalibrateGainEvent += ChannelCalibrateGainEventHandler;
                    Calibratables.Add(calibratableChannel);
                    // A cell with several calibratable channels is listed only once, while each of
                    // its channels is added to Calibratables.
                    if (!CalibratableCells.Contains(cell))
                    {
                        CalibratableCells.Add(cell);
                    }
                }

            }
        }
        /// <summary>
        /// Replaces the cell in the model only; unlike ChangeCellType(), no command is sent to the
        /// device.
        /// </summary>
        public void ChangeCellType(CellBaseViewModel cell, CellType newCellType)
        {
            // No action when the cell passed in already has the requested type.
            if (newCellType.Equals(cell.CellType)) { return; }

            int cellIndex;
            if (GetCellIndex(cell, out cellIndex))
            {
                if (MessageBox.Show("Внимание!\nНастройки ячейки и каналов будут потеряны.\nПродолжить?", "Изменение типа ячейки", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Detaches the old cell's channels so they no longer trigger device commands; the
                // new cell's channels are subscribed in their place below.
                foreach (ChannelBaseViewModel channel in cell.ChannelList)
                {
                    channel.PutChannelConfigEvent -= ChannelPutChannelConfigEventHandler;

                    ICalibratable calibratableChannel = channel as ICalibratable;
                    if (calibratableChannel != null)
                    {
                        calibratableChannel.CalibrateOffsetEvent -= ChannelCalibrateOffsetEventHandler;
                        calibratableChannel.CalibrateGainEvent -= ChannelCalibrateGainEventHandler;
                        Calibratables.Remove(calibratableChannel);
                    }
                }

                // The new cell is added back by SubscribeChannels only if it has calibratable
                // channels.
                CalibratableCells.Remove(cell);
                cell.ParameterChanged -= Component_ParameterChanged;
                // The replacement gets the slot index as its number and the ParameterChanged
                // subscription of the old cell.
                ComponentList[cellIndex] = CellBaseViewModel.Create(newCellType, (byte)cellIndex, 0, this.Type, true);
                ((CellBaseViewModel)ComponentList[cellIndex]).ParameterChanged += Component_ParameterChanged;
                SubscribeChannels((CellBaseViewModel)ComponentList[cellIndex]);
                // The new cell stays the chosen one, so a further change finds it.
                if (SelectedItem == cell) SelectedItem = ComponentList[cellIndex];
            }

            // DataPointList is rebuilt even when the cell was not found, so it always reflects the
            // current ComponentList.
            this.DataPointList.Clear();
            foreach (CellBaseViewModel component in ComponentList)
            {
                foreach (ChannelBaseViewModel channel in component.ChannelList)
                {
                    this.DataPointList.Add(channel.DataPoint);
                }
            }
        }

        public void SetSelectedCalibratableItem(object obj)
        {
            // Any object that does not implement ICalibratable sets the selection to null.
            SelectedCalibratableItem = obj as ICalibratable;
        }
    }
}
