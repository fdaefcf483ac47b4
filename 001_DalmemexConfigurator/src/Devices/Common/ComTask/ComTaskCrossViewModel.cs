/*
 * Communication task view model that ties the baud-rate choices to its port. Every port change
 * releases the old port, claims the new one, and copies the codes supported by a serial port into
 * BaudrateCodeCollection. Design mode offers general and port settings pages, debug mode a tag
 * viewer, and online access leaves the pages as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    class ComTaskCrossViewModel : ComTaskBaseViewModel
    {
        /// <summary>
        /// Keys 0 and 1 serve the design items and key 4 the debug item. Key 0 is also where
        /// SetSelectedOption lands for unknown ids.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Design.General"},
            {1, "Design.ComPortSettings"},
            {4, "Debugging.TagViewer"},
        };

        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } = new List<BaudrateCodes>();

        private BaudrateCodes baudrateCode;
        
        public ComTaskCrossViewModel():base()
        {
            Name = "CROSS";
        }

        #region Свойства

        /// <summary>
        /// GetAvailableComPortsA compares this value with each port's AvailableComTaskList to
        /// decide which ports are offered.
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

                // The base setter is replaced here, so the InUse release-and-claim steps are
                // repeated before the baud list is refreshed.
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

                        // The first supported code is selected. First throws
                        // InvalidOperationException when the serial port supports none.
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
        /// Online-access mode keeps the option items already loaded.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));

            // The first item carries ViewId 0, so the view key is "Design.General". IsSelected
            // keeps the explorer highlight matching it.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4));

            // ViewId 4 maps to "Debugging.TagViewer", which is selected and highlighted.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }                

        #endregion
    }
}
