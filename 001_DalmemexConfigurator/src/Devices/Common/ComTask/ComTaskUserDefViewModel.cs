/*
 * Holds the settings of a user-defined com task: the serial line format (baud rate, data bits,
 * parity, stop bits, handshake) and the option pages it shows. Choosing ComPortA marks the new
 * port in use and frees the old one. For a serial port it also refills the baud rate list from the
 * codes the port supports and selects the first of them. LoadDesignViews and LoadDebugViews fill
 * OptionExplorerItems with page ids that must be keys of optionViewsDict, then open the first page
 * by its view name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    internal class ComTaskUserDefViewModel : ComTaskBaseViewModel
    {
        /// <summary>
        /// Maps the view ids carried by each OptionExplorerItem to the view names put into
        /// SelectedOption; ids 2 and 3 are not used by this task, so only these three appear.
        /// </summary>
        protected override Dictionary<int, string> optionViewsDict { get; } =
            new Dictionary<int, string>()
            {
                { 0, "Design.General" },
                { 1, "Design.ComPortSettings" },
                { 4, "Debugging.TagViewer" }
            };

        public override ComTaskType Type
        {
            get { return ComTaskType.UserDef; }
        }

        public override ComPortBaseViewModel ComPortA
        {
            get
            {
                return comPortA;
            }
            set
            {
                var oldComPortValue = comPortA;
                // When Set reports no change, for example the same port chosen again, the InUse
                // flags and the baud rate list are left as they are.
                if (!Set<ComPortBaseViewModel>(ref comPortA, value))
                {
                    return;
                }

                // Release the previous port and mark the new one, so InUse follows whichever port
                // this task holds; a null value only frees the old port.
                if (oldComPortValue != null)
                    oldComPortValue.InUse = false;

                if (comPortA != null)
                    comPortA.InUse = true;

                this.BaudrateCodeCollection.Clear();
                // With no port or a non-serial one the list stays empty and the baud rate keeps
                // its value.
                var serialPort = comPortA as SerialPortViewModel;
                if (serialPort != null)
                {
                    foreach (var baudrateCode in serialPort.SupportedBaudrateCodeCollection)
                    {
                        this.BaudrateCodeCollection.Add(baudrateCode);
                    }
                    // Selects the port's first supported code; First throws if the port lists no
                    // codes.
                    BaudrateCode = this.BaudrateCodeCollection.First();
                }
            }
        }

        private BaudrateCodes baudrateCode;
        public List<BaudrateCodes> BaudrateCodeCollection { get; set; } = new List<BaudrateCodes>();
        public BaudrateCodes BaudrateCode
        {
            get
            {
                return baudrateCode;
            }
            set
            {
                Set<BaudrateCodes>(ref baudrateCode, value);
            }
        }

        public List<DataBits> DataBitsCollection { get; } =
            new List<DataBits>() { DataBits.Five, DataBits.Six, DataBits.Seven, DataBits.Eight };
        private DataBits dataBits = DataBits.Eight;
        public DataBits DataBits
        {
            get
            {
                return dataBits;
            }
            set
            {
                Set<DataBits>(ref dataBits, value);
            }
        }

        public List<Parity> ParityCollection { get; } =
            new List<Parity>() { Parity.None, Parity.Even, Parity.Odd, Parity.Mark, Parity.Space };
        private Parity parity = Parity.Odd;
        public Parity Parity
        {
            get
            {
                return parity;
            }
            set
            {
                Set<Parity>(ref parity, value);
            }
        }

        public List<Dalmemex.Common.StopBits> StopBitsCollection { get; } =
            new List<Dalmemex.Common.StopBits>() { Dalmemex.Common.StopBits.One, Dalmemex.Common.StopBits.Two, Dalmemex.Common.StopBits.OnePointFive };
        /// <summary>
        /// stopBits has no initializer, so it starts at the enum's default value, unlike the other
        /// line settings which start at Eight, Odd and RequestToSend.
        /// </summary>
        private Dalmemex.Common.StopBits stopBits;
        public Dalmemex.Common.StopBits StopBits
        {
            get
            {
                return stopBits;
            }
            set
            {
                Set<Dalmemex.Common.StopBits>(ref stopBits, value);
            }
        }

        public List<Handshake> HandshakeCollection { get; } =
            new List<Handshake>() { Handshake.None, Handshake.XOnXOff, Handshake.RequestToSend };
        private Handshake handshake = Handshake.RequestToSend;
        public Handshake Handshake
        {
            get
            {
                return handshake;
            }
            set
            {
                Set<Handshake>(ref handshake, value);
            }
        }


        public ComTaskUserDefViewModel() : base()
        {
            this.Name = "UserDef";
        }

        /// <summary>
        /// The user-defined task has no config pages, so nothing is loaded here.
        /// </summary>
        protected override void LoadConfigViews()
        {

        }

        protected override void LoadDesignViews()
        {
            // Clearing first stops items from an earlier Load call, such as the debug page, from
            // staying in the list.
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Общие", 0)); // General
            OptionExplorerItems.Add(new OptionExplorerItem("Настройки ком. порта", 1)); // ComPortSettings

            // The first item's id 0 maps to "Design.General", which becomes the open page; every
            // id added above must exist in optionViewsDict or the lookup throws.
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }

        protected override void LoadDebugViews()
        {
            OptionExplorerItems.Clear();

            OptionExplorerItems.Add(new OptionExplorerItem("Просмотр тегов", 4)); // TagViewer

            // While debugging only the tag viewer is offered; its id 4 maps to
            // "Debugging.TagViewer".
            SelectedOption = optionViewsDict[OptionExplorerItems[0].ViewId];
            OptionExplorerItems[0].IsSelected = true;
        }
    }
}
