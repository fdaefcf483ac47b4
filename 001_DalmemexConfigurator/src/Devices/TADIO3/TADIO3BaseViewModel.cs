/*
 * Shared base for TADIO3 device view models that decides which option pages the explorer shows. A
 * mode change from the shell calls one of three virtual loaders, and subclasses override these to
 * refill OptionExplorerItems. SetSelectedOption maps a clicked item's ViewId to a view name
 * through the subclass's optionViewsDict and stores that name in SelectedOption. Toggling advanced
 * mode rebuilds the online-access list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.Common.CP;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    internal abstract class TADIO3BaseViewModel : CPSlaveViewModel
    {
        public ObservableCollection<OptionExplorerItem> OptionExplorerItems { get; } = new ObservableCollection<OptionExplorerItem>();

        private string selectedOption = String.Empty;
        public string SelectedOption
        {
            get { return selectedOption; }
            set { Set(ref selectedOption, value); }
        }

        private ICalibratable selectedCalibratableItem;
        public ICalibratable SelectedCalibratableItem
        {
            get { return selectedCalibratableItem; }
            set
            {
                Set(ref selectedCalibratableItem, value);
            }
        }

        /// <summary>
        /// Maps an option's ViewId to its view name. It must contain the
        /// TADIO3ConfigOptionType.General key, because SetSelectedOption falls back to that key and
        /// would otherwise throw KeyNotFoundException.
        /// </summary>
        protected abstract Dictionary<int, string> optionViewsDict { get; }

        protected TADIO3BaseViewModel() : base()
        {
        }

        /// <summary>
        /// The base handler runs first, then the option list is rebuilt for the new mode. Modes
        /// other than the three listed leave the current list unchanged.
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
        /// Arguments that are not an OptionExplorerItem, including null, are ignored. An item whose
        /// ViewId has no entry selects the General config view instead.
        /// </summary>
        public void SetSelectedOption(object obj)
        {
            OptionExplorerItem viewItem = obj as OptionExplorerItem;
            if (viewItem != null)
            {
                int id = (int)TADIO3ConfigOptionType.General;
                if (optionViewsDict.ContainsKey(viewItem.ViewId))
                {
                    id = viewItem.ViewId;
                }

                SelectedOption = optionViewsDict[id];
            }
        }

        /// <summary>
        /// Only the online-access list depends on advanced mode, so only that list is rebuilt. In
        /// Design or Debug mode the current list stays as it is.
        /// </summary>
        protected override void AdvancedModeChangedHandler(bool mode)
        {
            base.AdvancedModeChangedHandler(mode);
            if (shell.Mode == ConfiguratorMode.OnlineAccess)
            {
                LoadConfigViews();
            }
        }
    }
}
