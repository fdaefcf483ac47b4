using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.ZBus;
using Dalmemex.ZBUS;

namespace Dalmemex.Configurator.Devices.TADIO3V2
{
    /// <summary>
    /// Shared base for the TADIO3V2 ZBus modules: the channel list, the option explorer rebuilt on
    /// every mode change, and the basic device slot.
    /// </summary>
    internal abstract class TADIO3V2BaseViewModel : ZBusSlaveViewModel
    {
        /// <summary>
        /// Slot holding the module's own registers; channel registers are indexes in it.
        /// </summary>
        public const byte BasicDeviceSlot = 0;

        public ObservableCollection<object> ComponentList { get; } = new ObservableCollection<object>();

        public ObservableCollection<OptionExplorerItem> OptionExplorerItems { get; } = new ObservableCollection<OptionExplorerItem>();

        private string selectedOption = String.Empty;
        public string SelectedOption
        {
            get { return selectedOption; }
            set { Set(ref selectedOption, value); }
        }

        protected abstract Dictionary<int, string> optionViewsDict { get; }

        protected TADIO3V2BaseViewModel() : base()
        {
            SlotServiceAdd();
        }

        /// <summary>
        /// Each mode loads its own option list; modes other than the three handled leave the list
        /// unchanged.
        /// </summary>
        protected override void ConfiguratorModeChangedHandler(ConfiguratorMode mode)
        {
            base.ConfiguratorModeChangedHandler(mode);
            if (mode == ConfiguratorMode.Design)
            {
                LoadDesignViews();
            }
            else if (mode == ConfiguratorMode.Debug)
            {
                LoadDebugViews();
            }
            else if (mode == ConfiguratorMode.OnlineAccess)
            {
                LoadConfigViews();
            }
        }

        protected virtual void LoadConfigViews()
        {
        }

        protected virtual void LoadDesignViews()
        {
        }

        protected virtual void LoadDebugViews()
        {
        }

        /// <summary>
        /// Ids missing from optionViewsDict fall back to view id 0 (General).
        /// </summary>
        public void SetSelectedOption(object obj)
        {
            OptionExplorerItem viewItem = obj as OptionExplorerItem;
            if (viewItem != null)
            {
                int id = 0;
                if (optionViewsDict.ContainsKey(viewItem.ViewId))
                {
                    id = viewItem.ViewId;
                }

                SelectedOption = optionViewsDict[id];
            }
        }

        /// <summary>
        /// Adds the basic device slot; modules add their channel indexes to it.
        /// </summary>
        protected virtual void SlotServiceAdd()
        {
            slotIndexList.Add(new Slot { Id = BasicDeviceSlot, IndexList = new List<Index>() });
        }

        /// <summary>
        /// A channel parameter change is written to the module and then read back, so the view
        /// shows what the module now holds. Without a ZBus link (design mode) the change stays in
        /// the view model.
        /// </summary>
        protected async void Component_ParameterChangedAsync(object sender, EventArgs e)
        {
            if (shell.Connection.ZBusMaster == null)
            {
                return;
            }

            WriteConfigToDevice(shell.Connection);
            await ReadConfigFromDeviceAsync(shell.Connection);
        }
    }

    /// <summary>
    /// I/O module descriptors of the TADIO3V2 modules: bits 15-14 direction (1 in, 2 out), bits
    /// 13-8 count minus one, bits 7-0 ZBus data type.
    /// </summary>
    internal static class ModuleTypes
    {
        public const ushort MODULE_DI32 = (1 << 14) | (31 << 8) | (ushort)ZBusDataType.kDataTypeBool;
        public const ushort MODULE_DO32 = (2 << 14) | (31 << 8) | (ushort)ZBusDataType.kDataTypeBool;
        public const ushort MODULE_AI16 = (1 << 14) | (15 << 8) | (ushort)ZBusDataType.kDataTypeFloat;
    }
}
