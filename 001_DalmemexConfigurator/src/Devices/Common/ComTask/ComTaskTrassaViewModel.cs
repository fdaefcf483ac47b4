/*
 * Communication task view model that can hold a second, redundant port besides ComPortA. Both port
 * setters claim the new port and release the old one through InUse. Because held ports are
 * flagged, the A and B availability lists keep the two ports apart. Turning IsRedund off releases
 * and clears port B. Baud-rate choices come from port A when it is a serial port. Design mode
 * shows general and port settings, and debug mode shows no pages.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    class ComTaskTrassaViewModel : ComTaskBaseViewModel, IComPortRedundantable
    {
        private bool isRedund;

        private ComPortBaseViewModel comPortB;

        private BaudrateCodes baudrateCode;

        private ushort timeout;

        /// <summary>
        /// Only design pages exist here, because LoadDebugViews adds no item that would need
        /// another key.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } = new Dictionary<int, string>
        {
            {0, "Design.General"},
            {1, "Design.ComPortSettings"},
        };

        /// <summary>
        /// Candidates for ComPortB. GetAvailableComPortsB rebuilds this list and replaces the
        /// instance.
        /// </summary>
        public List<ComPortBaseViewModel> AvailableComPortCollectionB { get; set; } = new List<ComPortBaseViewModel>();

        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } = new List<BaudrateCodes>();
        
        public ComTaskTrassaViewModel() : base()
        {
            Name = "Trassa";
        }

        #region Свойства

        public override ComTaskType Type { get { return ComTaskType.TRASSA; } }

        public bool IsRedund
        {
            get
            {
                return this.isRedund;
            }
            set
            {
                // Turning redundancy off releases and clears port B. The ComPortB setter also
                // clears InUse on the old port, so the flag ends false either way. Turning
                // redundancy on claims no port by itself.
                if (Set(ref this.isRedund, value, nameof(IsRedund)))
                {
                    if (this.isRedund == false && ComPortB != null)
                    {
                        // освобождаем второй порт
                        this.ComPortB.InUse = false;
                        this.ComPortB = null;
                    }
                }
            }
        }

        public override ComPortBaseViewModel ComPortA
        {
            get
            {
                return this.comPortA;
            }
            set
            {
                ComPortBaseViewModel prev = comPortA;

                // This override replaces the base setter and repeats its InUse bookkeeping. The
                // baud list below is derived from port A alone.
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
                        // InvalidOperationException when the port lists none.
                        BaudrateCode = BaudrateCodeCollection.First();
                    }
                }
            }
        }

        public ComPortBaseViewModel ComPortB
        {
            get
            {
                return this.comPortB;
            }
            set
            {
                ComPortBaseViewModel prev = comPortB;

                // The same claim-and-release rule applies as for port A. A port held as B is
                // InUse, so GetAvailableComPortsA leaves it out, and the reverse holds for the B
                // list.
                if (Set(ref this.comPortB, value, nameof(ComPortB)))
                {
                    if (prev != null)
                    {
                        prev.InUse = false;
                    }

                    if (this.comPortB != null)
                    {
                        this.comPortB.InUse = true;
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

        public ushort Timeout
        {
            get
            {
                return this.timeout;
            }
            set
            {
                // A ushort, so 0 to 65535. Any value in that range is stored without a further
                // check.
                Set(ref timeout, value, nameof(Timeout));
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Online-access mode leaves the current option items as they are.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            this.OptionExplorerItems.Clear();
            this.OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            this.OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));

            // ViewId 0 of the first item gives "Design.General", and that item is highlighted to
            // match.
            this.SelectedOption = this.optionViewsDict[this.OptionExplorerItems[0].ViewId];

            this.OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            // Debug mode shows no option pages, and SelectedOption keeps whatever key it held
            // before.
            this.OptionExplorerItems.Clear();
        }

        #endregion

        #region Методы

        public void GetAvailableComPortsB()
        {
            // удаляем лишнее
            this.AvailableComPortCollectionB.RemoveAll((x) =>
            {
                // Keeps at most the current B port, or nothing when ComPortB is null.
                return x != this.ComPortB;
            });

            // добавляем новые com порты разрешенные для данной задачи
            foreach (ComPortBaseViewModel comPort in AvailableComPortCollection)
            {
                // Unlike the A list, entries are not matched against the task type, so any free
                // port qualifies. Example: COM1 held as A, COM2 free and COM3 held as B gives COM2
                // and COM3.
                if (comPort.InUse == false || (comPort == ComPortB && AvailableComPortCollectionB.Contains(comPort) == false))
                {
                    AvailableComPortCollectionB.Add(comPort);
                }
            }

            // The sorted copy replaces the list instance, which is why the change notification
            // follows.
            AvailableComPortCollectionB = AvailableComPortCollectionB.OrderBy((x) =>
            {
                return x.Name;
            }).ToList();

            NotifyOfPropertyChange(nameof(AvailableComPortCollectionB));
        }

        #endregion
    }
}
