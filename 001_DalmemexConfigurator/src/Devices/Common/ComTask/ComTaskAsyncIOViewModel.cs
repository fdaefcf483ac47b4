/*
 * Communication task for asynchronous I/O over one COM port. It exposes the port choice, a baud
 * rate picked from that port's supported codes, and the option pages shown in design and debug
 * modes. Assigning ComPortA moves the in-use mark from the old port to the new one and refills the
 * baud list. Page ids map to view names through optionViewsDict.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    internal class ComTaskAsyncIOViewModel : ComTaskBaseViewModel
    {
        private BaudrateCodes baudrateCode;

        /// <summary>
        /// Keys must match the ids given to OptionExplorerItem in the Load*Views methods; looking
        /// up an id missing from this dictionary throws KeyNotFoundException.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
                                                                                  {
                                                                                      {0, "Design.General"},
                                                                                      {1, "Design.ComPortSettings"},
                                                                                      {4, "Debugging.TagViewer"}
                                                                                  };

        public override ComTaskType Type
        {
            get { return ComTaskType.kComTaskTypeAsyncIO; }
        }

        public override ComPortBaseViewModel ComPortA
        {
            get { return comPortA; }
            set
            {
                ComPortBaseViewModel prevCP = comPortA;

                // Set returns false when the value is unchanged, so reassigning the same port
                // leaves the in-use marks and the baud list untouched.
                if (!Set(ref comPortA, value))
                {
                    return;
                }

                if (prevCP != null)
                {
                    prevCP.InUse = false;
                }

                if (comPortA != null)
                {
                    comPortA.InUse = true;
                }

                // The baud list is rebuilt for the new port, and the baud rate resets to that
                // port's first supported code; with no port or a non-serial one the list stays
                // empty and the baud rate keeps its value.
                BaudrateCodeCollection.Clear();
                var serialPort = comPortA as SerialPortViewModel;
                if (serialPort != null)
                {
                    foreach (var bc in serialPort.SupportedBaudrateCodeCollection)
                    {
                        BaudrateCodeCollection.Add(bc);
                    }

                    // First throws if the serial port reports no supported baud codes.
                    BaudrateCode = BaudrateCodeCollection.First();
                }
            }
        }

        public BaudrateCodes BaudrateCode
        {
            get { return baudrateCode; }
            set { Set(ref baudrateCode, value); }
        }

        /// <summary>
        /// This is a plain List, so Clear and Add raise no collection-change notifications for
        /// bindings.
        /// </summary>
        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } =
            new List<BaudrateCodes>();

        public ComTaskAsyncIOViewModel()
        {
            Name = "AsyncIO";
        }

        /// <summary>
        /// Configuration mode adds no pages and leaves OptionExplorerItems as it was.
        /// </summary>
        protected override void LoadConfigViews()
        {
            return;
        }

        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));

            // The first page is selected by default, both in the view name and in the explorer
            // item's highlight.
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();
            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4));

            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }
    }
}
