/*
 * Base view model for a communication task that owns a COM port, shows option pages that depend on
 * the configurator mode, and can be deleted from the explorer. A mode change runs the base handler
 * and then one of the Load*Views methods, which refill OptionExplorerItems. Picking an item turns
 * its ViewId into a view key through optionViewsDict and stores that key in SelectedOption. The
 * ComPortA setter keeps each port's InUse flag in step with the task that holds it.
 * GetAvailableComPortsA reads those shared flags and this task's Type to build the list of ports
 * the user can pick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    public abstract partial class ComTaskBaseViewModel : CfgViewModelBase, IComTask, IDisposable, IDataPointSource
    {
        #region Автосвойства

        /// <summary>
        /// Task number within the controller; this class never assigns it, so the owner sets
        /// it.
        /// </summary>
        public byte Id { get; set; }       
        /// <summary>
        /// Pool of ports the task may choose from. It is only read here, as the source that
        /// GetAvailableComPortsA filters, so it must be filled before that call offers anything.
        /// </summary>
        public List<ComPortBaseViewModel> AvailableComPortCollection { get; set; } = new List<ComPortBaseViewModel>();
        /// <summary>
        /// Filtered, name-sorted candidates for ComPortA. GetAvailableComPortsA replaces the list
        /// instance each time, so bindings rely on the property-change notification and not on list
        /// events.
        /// </summary>
        public List<ComPortBaseViewModel> AvailableComPortCollectionA { get; set; } = new List<ComPortBaseViewModel>();
        public ObservableCollection<DataPointMy> DataPointList { get; protected set; } = new ObservableCollection<DataPointMy>();
        public List<IDataPointSource> DataPointSourceList { get; private set; } = new List<IDataPointSource>();
        public ObservableCollection<OptionExplorerItem> OptionExplorerItems { get; } = new ObservableCollection<OptionExplorerItem>();

        #endregion

        #region Поля

        protected ComPortBaseViewModel comPortA;

        private RelayCommand removeComTaskCmd;

        private string selectedOption = string.Empty;

        #endregion

        #region Свойства

        /// <summary>
        /// Maps OptionExplorerItem.ViewId to the view key kept in SelectedOption. Each subclass
        /// shown defines key 0, which SetSelectedOption uses as its fallback.
        /// </summary>
        protected abstract Dictionary<int, string> optionViewsDict { get; }

        public abstract ComTaskType Type { get; }

        public virtual ComPortBaseViewModel ComPortA
        {
            get
            {
                return this.comPortA;
            }
            set
            {
                ComPortBaseViewModel prev = comPortA;                

                // Set reports whether the value changed, and only then is the old port released
                // and the new one claimed. Example: switching from port X to port Y leaves X.InUse
                // false and Y.InUse true. Assigning the same port does nothing, and assigning null
                // only releases the old one.
                if (Set(ref this.comPortA, value, nameof(ComPortA)))
                {
                    if (prev != null)
                    {
                        prev.InUse = false;
                    }
                    
                    if (this.comPortA != null)
                    {
                        this.comPortA.InUse = true;
                    }
                }
            }
        }

        public string SelectedOption { get { return this.selectedOption; } set { this.Set(ref this.selectedOption, value, nameof(SelectedOption)); } }

        #endregion
        #region Конструкторы

        protected ComTaskBaseViewModel()
        {
            ContextMenuViewModel removeComTask = new ContextMenuViewModel("Удалить задачу", RemoveComTaskCmd, this);
            ConMenuCmdList.Add(removeComTask);
            // This runs before any subclass constructor body and while AvailableComPortCollection
            // is still its empty initial list, so it only publishes an empty A list.
            GetAvailableComPortsA();
        }        

        #endregion

        #region Методы

        protected override void ConfiguratorModeChangedHandler(ConfiguratorMode mode)
        {
            base.ConfiguratorModeChangedHandler(mode);

            // The base handler runs first. Modes other than these three leave the option list as
            // it was.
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

        public void SetSelectedOption(object obj)
        {
            OptionExplorerItem item = obj as OptionExplorerItem;

            if (item == null)
            {
                return;
            }

            // Arguments that are not option items are ignored. An unknown view id falls back to
            // key 0, so an item with ViewId 7 selects the same view as one with ViewId 0.
            int index = 0;

            if (optionViewsDict.ContainsKey(item.ViewId))
            {
                index = item.ViewId;
            }

            SelectedOption = this.optionViewsDict[index];                      
        }

        public virtual void GetAvailableComPortsA()
        {
            // удаляем лишнее
            AvailableComPortCollectionA.RemoveAll((x) => 
            {
                return x != this.ComPortA;
            });

            // добавляем новые com порты разрешенные для данной задачи
            foreach (ComPortBaseViewModel comPort in AvailableComPortCollection)
            {
                if (comPort != null)
                {
                    if (comPort.AvailableComTaskList.Contains(this.Type) == true)
                    {
                        // A free port qualifies. The held port is InUse by this task, so the
                        // second test re-adds it unless RemoveAll already kept it. Example: P1 is
                        // free, P2 is held here and P3 is held by another task, giving P1 and P2.
                        if (comPort.InUse == false || (comPort == ComPortA && AvailableComPortCollectionA.Contains(comPort) == false))
                        {
                            AvailableComPortCollectionA.Add(comPort);
                        }
                    }
                }
            }

            // Sorting produces a new List, so the property now refers to a different instance than
            // before.
            AvailableComPortCollectionA = AvailableComPortCollectionA.OrderBy((x) =>
            {
                return x.Name;
            }).ToList();

            this.NotifyOfPropertyChange(nameof(AvailableComPortCollectionA));
        }

        #endregion

        #region Команды

        public RelayCommand RemoveComTaskCmd
        {
            get
            {
                // The command is created on first read and then reused.
                if (removeComTaskCmd == null)
                {
                    removeComTaskCmd = new RelayCommand(RemoveComTaskCmdExecute, RemoveComTaskCmdCanExecute);
                }

                return removeComTaskCmd;
            }

            private set
            {
                removeComTaskCmd = value;
            }
        }

        private void RemoveComTaskCmdExecute(object obj)
        {
            IExplorerItem item = obj as IExplorerItem;

            if (item == null)
            {
                return;
            }

            // Removal needs Yes in a modal dialog, and then the shell removes the item. Any other
            // answer leaves everything unchanged.
            MessageBoxResult result = MessageBox.Show("Продолжить удаление задачи?", "Удаление задачи", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            shell.RemoveExplorerItem(item);            
        }

        private bool RemoveComTaskCmdCanExecute(object obj)
        {
            // The command is always enabled.
            return true;
        }

        #endregion
    }
}
