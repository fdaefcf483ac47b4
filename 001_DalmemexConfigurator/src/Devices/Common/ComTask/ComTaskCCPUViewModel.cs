/*
 * Communication task view model whose port setter refills the baud-rate choices whenever the new
 * port is a serial port. Its option pages follow the mode: general and port settings in design
 * mode, a tag viewer in debug mode, and no change in online access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    class ComTaskCCPUViewModel : ComTaskBaseViewModel
    {       
        /// <summary>
        /// Keys 0 and 1 back the design items and key 4 backs the debug item. SetSelectedOption
        /// falls back to key 0 for any id not listed.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Design.General"},
            {1, "Design.ComPortSettings"},
            {4, "Debugging.TagViewer"},
        };

        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } = new List<BaudrateCodes>();

        private BaudrateCodes baudrateCode;

        public ComTaskCCPUViewModel()
        {
            Name = "CCPU";
        }

        #region Свойства

        /// <summary>
        /// GetAvailableComPortsA matches this value against each port's AvailableComTaskList, so it
        /// decides which ports this task is offered.
        /// </summary>
        public override ComTaskType Type { get { return ComTaskType.CROSS; } }

        public override ComPortBaseViewModel ComPortA
        {
            get
            {
                return this.comPortA;
            }
            set
            {
                ComPortBaseViewModel prev = comPortA;

                // This override replaces the base setter, so it repeats the InUse bookkeeping
                // before rebuilding the baud list.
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

                    // список доступных скоростей
                    BaudrateCodeCollection.Clear();

                    // With no port or a non-serial one the list stays empty and the baud rate
                    // keeps its value.
                    var serialPort = comPortA as SerialPortViewModel;
                    if (serialPort != null)
                    {
                        foreach (BaudrateCodes item in serialPort.SupportedBaudrateCodeCollection)
                        {
                            BaudrateCodeCollection.Add(item);
                        }

                        // The first supported code becomes the selection. First throws
                        // InvalidOperationException if the serial port lists no codes.
                        BaudrateCode = BaudrateCodeCollection.First();
                    }
                }
            }
        }

        public BaudrateCodes BaudrateCode
        {
            get
            {
                return this.baudrateCode;
            }
            set
            {
                Set(ref baudrateCode, value, nameof(BaudrateCode));
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// In online-access mode, whatever option items are already shown stay in place.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));

            // The first item has ViewId 0, so SelectedOption becomes "Design.General". Marking the
            // item IsSelected keeps the explorer highlight in step with the view that is shown.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4));

            // ViewId 4 resolves to "Debugging.TagViewer", and that item is highlighted to match.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        #endregion
    }
}
