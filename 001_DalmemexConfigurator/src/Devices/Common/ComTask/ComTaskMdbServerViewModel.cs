/*
 * Communication task view model that follows its port's capabilities. Changing ComPortA releases
 * the previous port, claims the new one, and, when the new port is a serial port, copies its
 * supported baud-rate codes and selects the first one. Option pages are general and port settings
 * when designing and a tag viewer when debugging, and online access keeps what is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    class ComTaskMdbServerViewModel : ComTaskBaseViewModel
    {        
        /// <summary>
        /// Keys 0 and 1 are the design pages and key 4 is the debug page. Ids not listed fall back
        /// to key 0 in SetSelectedOption.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Design.General"},
            {1, "Design.ComPortSettings"},
            {4, "Debugging.TagViewer"},
        };

        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } = new List<BaudrateCodes>();

        private BaudrateCodes baudrateCode;

        public ComTaskMdbServerViewModel() : base()
        {
            Name = "MdbServer";
        }

        #region Свойства

        /// <summary>
        /// GetAvailableComPortsA offers only ports whose AvailableComTaskList contains this value.
        /// </summary>
        public override ComTaskType Type { get { return ComTaskType.MDBSERVER; } }

        public override ComPortBaseViewModel ComPortA
        {
            get
            {
                return this.comPortA;
            }
            set
            {
                ComPortBaseViewModel prev = comPortA;

                // Because this override replaces the base setter, it carries its own copy of the
                // InUse bookkeeping, followed by the baud-rate refresh.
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

                        // The first supported code is chosen by default. First throws
                        // InvalidOperationException if the serial port reports an empty list.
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
        /// In online-access mode, the option items loaded for the previous mode remain.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));
            
            // ViewId 0 of the first item yields "Design.General". IsSelected then highlights the
            // same item in the explorer.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4));

            // ViewId 4 yields "Debugging.TagViewer" for the only debug item.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }              

        #endregion
    }
}
