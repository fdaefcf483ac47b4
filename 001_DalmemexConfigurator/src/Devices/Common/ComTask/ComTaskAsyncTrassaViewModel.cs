/*
 * View model for an "Async Trassa" communication task: it reports its task type, maps option IDs
 * to view resource keys, and fills the option explorer for each mode. Assigning port A moves the
 * in-use flag from the old port to the new one. For a serial port it also refills the baud-rate
 * list from the codes that port supports and selects the first one. Design mode offers options 0
 * and 1, debug mode offers option 4, and config mode adds nothing.
 */
namespace Dalmemex.Configurator.Devices.Common.ComTask
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Caliburn.Micro;
    using Dalmemex.Common;

	/// <summary>
	/// ViewModel опций задания "Async Trassa"
	/// </summary>
	internal class ComTaskAsyncTrassaViewModel : ComTaskBaseViewModel
	{
        public override ComTaskType Type
        {
            get { return ComTaskType.AsyncTrassa; }
        }

        private BaudrateCodes baudrateCode;

        /// <summary> 
        /// Словарь с шаблонами View для выбранной опции
        /// </summary>
        /// <remarks>
        /// Ключ словаря - ID опции
        /// Значение словаря - строковое представление ключа, по которому ищется ресурс
        /// </remarks>
        protected override Dictionary<int, string> optionViewsDict
        {
            get;
        } = new Dictionary<int, string>()
        {
            { 0, "Design.General"               },
            { 1, "Design.ComPortSettings"       },
            { 4, "Debugging.TagViewer"          },
        };

        /// <inheritdoc />
        public override ComPortBaseViewModel ComPortA
        {
            get { return comPortA; }
            set
            {
                // The old port is captured before Set overwrites the field, so its flag can still
                // be cleared afterwards.
                var prevComPort = comPortA;

                // The flag moves and the list is refilled only when Set reports that the value
                // changed.
                if (Set(ref comPortA, value))
                {
                    if (prevComPort != null)
                        prevComPort.InUse = false;

                    if (comPortA != null)
                        comPortA.InUse = true;

                    // The list is cleared for any new port, so a null or non-serial port leaves it
                    // empty while BaudrateCode keeps its previous value.
                    BaudrateCodeCollection.Clear();

                    var serialPort = comPortA as SerialPortViewModel;

                    if (serialPort != null)
                    {
                        foreach (var baudrate in serialPort.SupportedBaudrateCodeCollection)
                        {
                            BaudrateCodeCollection.Add(baudrate);
                        }

                        // First() throws if the serial port supports no baud-rate codes.
                        BaudrateCode = BaudrateCodeCollection.First();
                    }
                }
            }
        }

        public BaudrateCodes BaudrateCode
        {
            get { return baudrateCode; }
            set
            {
                Set(ref baudrateCode, value);
            }
        }

        /// <summary>
        /// This list is refilled in place by the ComPortA setter rather than replaced.
        /// </summary>
        public List<BaudrateCodes> BaudrateCodeCollection
        {
            get;
            set;
        }
        = new List<BaudrateCodes>();


        public ComTaskAsyncTrassaViewModel()
        {
            Name = "AsyncTrassa";
        }

        /// <summary>
        /// Config mode adds no option items and selects no view.
        /// </summary>
        protected override void LoadConfigViews()
        {
        }

        /// <summary>
        /// Загрузка представления для режима "Дизайн"
        /// </summary>
        protected override void LoadDesignViews()
        {
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0));
            OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1));

            // The first item is selected, and its ViewId is looked up in optionViewsDict; for
            // example, ID 0 yields "Design.General". The lookup throws if an ID is missing from
            // the dictionary.
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        /// <summary>
        /// Загрузка представления для режима "Отладка"
        /// </summary>
        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4));

            // ID 4 resolves to "Debugging.TagViewer".
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }
	}
}
