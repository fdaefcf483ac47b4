using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel;
using Dalmemex.Configurator.Devices.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell
{
    /// <summary> Базовая плата </summary>
    public abstract class CellBaseViewModel : CfgViewModelBase, IDataPointSource
    {
        /// <summary> Тип платы </summary>
        public abstract CellType CellType { get; }
        /// <summary> Номер платы </summary>
        public byte CellNum { get; private set; }
        /// <summary> Выбранный канал </summary>
        private ChannelBaseViewModel seletedItem;

        /// <summary> Создает соотвествующую модель платы в зависимости от ее типа </summary>
        public static CellBaseViewModel Create(CellType type, byte cellNum,
            byte firstChannelNum, DeviceType deviceType, bool cpu2)
        {
            // An undefined value throws here. Defined types that no case handles fall to the
            // default and become an empty board.
            if (!Enum.IsDefined(typeof(CellType), type))
                throw new ArgumentException("Incorrect cell type");

            CellBaseViewModel viewModel = null;

            switch (type)
            {
                case CellType.CELL_TYPE_EMPTY:
                    viewModel = new CellEmptyViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_AI4:
                // AI4 and AI4_v2 build the same model, and its CellType always reports AI4.
                case CellType.CELL_TYPE_AI4_v2:
                    viewModel = new CellAI4ViewModel(cellNum, firstChannelNum, cpu2);
                    break;
                case CellType.CELL_TYPE_AI2:
                    viewModel = new CellAI2ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_AI3:
                    viewModel = new CellAI3ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_DI2:
                    // On PND_X396 and the TADIO3 cellular module the DI2 slot is shown as DI5, and
                    // likewise DO2 as DO6. These subclasses keep the parent's CellType.
                    if (deviceType == DeviceType.PND_X396 || deviceType == DeviceType.TADIO3)
                        viewModel = new CellDI5ViewModel(cellNum, firstChannelNum, cpu2);
                    else
                        viewModel = new CellDI2ViewModel(cellNum, firstChannelNum, cpu2);
                    break;
                case CellType.CELL_TYPE_DI8:
                    viewModel = new CellDI8ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_AI8:
                    viewModel = new CellAI8ViewModel(cellNum, firstChannelNum, deviceType);
                    break;
                case CellType.CELL_TYPE_AI8_v2:
                    // AI8_v2 builds the same model, and the v2 channels are chosen inside the
                    // constructor by device type, not by cell type.
                    viewModel = new CellAI8ViewModel(cellNum, firstChannelNum, deviceType);
                    break;
                case CellType.CELL_TYPE_T8:
                    viewModel = new CellTC8ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_R8:
                    viewModel = new CellTR8ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_DO8:
                    viewModel = new CellDO8ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_DO2:
                    if (deviceType == DeviceType.PND_X396 || deviceType == DeviceType.TADIO3)
                        viewModel = new CellDO6ViewModel(cellNum, firstChannelNum, cpu2);
                    else
                        viewModel = new CellDO2ViewModel(cellNum, firstChannelNum, cpu2);
                    break;
                case CellType.CELL_TYPE_DO0:
                    viewModel = new CellDO0ViewModel(cellNum, firstChannelNum);
                    break;
                case CellType.CELL_TYPE_FI3:                    
                    viewModel = new CellFI3ViewModel(cellNum, firstChannelNum, cpu2);
                    break;
                case CellType.CELL_TYPE_AO4:
                    viewModel = new CellAO4ViewModel(cellNum, firstChannelNum, cpu2);
                    break;
                default:
                    viewModel = new CellEmptyViewModel(cellNum, firstChannelNum);
                    break;
            }

            return viewModel;
        }

        /// <summary> Список каналов платы </summary>
        public List<ChannelBaseViewModel> ChannelList { get; private set; }
            = new List<ChannelBaseViewModel>();
        /// <summary> Коллекция входных и выходных параметров устройсвта </summary>
        public ObservableCollection<DataPointMy> DataPointList { get; protected set; }
            = new ObservableCollection<DataPointMy>();
        /// <summary> Список источников данных </summary>
        public List<IDataPointSource> DataPointSourceList { get; private set; }
            = new List<IDataPointSource>();

        /// <summary> Базовая плата, конструктор </summary>
        protected CellBaseViewModel(byte cellNum, byte firstChannelNum)
        {
            Name = "CellBaseViewModel";
            // CellNum is one-based: slot index 0 is stored as 1. A byte index of 255 wraps to 0.
            CellNum = (byte)(cellNum + 1);
        }

        /// <summary> Собрать данные из каналов согласно RaplyProperty </summary>
        public virtual byte[] GetData()
        {
            // Boards that do not override GetData or SetData throw when live data is exchanged.
            // GetData: DO0 and DO8; SetData: AI2, AI3, AI8, DI8, DO0, DO8, TC8 and TR8, whose
            // overrides are not in this code.
            throw new NotImplementedException();
        }

        /// <summary> Разложить данные из массива по каналам согласно RaplyProperty </summary>
        public virtual void SetData(byte[] data)
        {
            throw new NotImplementedException();
        }

        /// <summary> Выбранный канал </summary>
        public ChannelBaseViewModel SelectedItem
        {
            get { return seletedItem; }
            set { Set(ref seletedItem, value); }
        }

        /// <summary> Возникает при изменении параметра </summary>
        public event EventHandler ParameterChanged;

        /// <summary> Получить собственный массив конфигурации для плат в <c>byte</c> </summary>
        public virtual byte[] GetBytesFromConfig()
        {
            // Boards without an override throw when the configuration is built.
            throw new NotImplementedException();
        }

        protected void OnParameterChanged(EventArgs e)
        {
            ParameterChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Any channel parameter change is re-raised as a board-level change with null event args.
        /// </summary>
        protected void Ch_ParameterChanged(object sender, EventArgs e)
        {
            OnParameterChanged(null);
        }

        public List<IDataPoint> GetDataPointList()
        {
            throw new NotImplementedException();
        }

        public virtual void SetSelectedItemCmd(ChannelBaseViewModel obj)
        {
            SelectedItem = obj;
        }
        public void Test()
        {

        }
    }
}
