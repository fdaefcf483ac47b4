/*
 * Base for IEC 60870 link view models, holding three field lengths in bytes: ASDU address,
 * information object address and reason. Each length has a default, and each has a static
 * dictionary that pairs the allowed lengths with the text shown for them.
 */
namespace Dalmemex.Configurator.Devices.CPU2.Links
{
    using System.Collections.Generic;

    using Dalmemex.Configurator.Devices.Common;

    public abstract class LinkIEC60870ViewModel : LinkBaseViewModel, ILinkIEC60870
    {
        #region CollectionItems

        /// <summary>
        /// Static, so one instance of each dictionary is shared by every link. Its keys are the
        /// allowed lengths in bytes, and its values are the display text, which here is just the
        /// number itself.
        /// </summary>
        private static readonly Dictionary<byte, string/*description*/> asduAddressStructureByteLengthCollection =
            new Dictionary<byte, string>
            {
                { 1, "1" },
                { 2, "2" },
            };

        public Dictionary<byte, string> AsduAddressStructureByteLengthCollection
        {
            get { return asduAddressStructureByteLengthCollection; }
        }

        /// <summary>
        /// Allows one to three bytes, one more choice than the ASDU address and reason lists.
        /// </summary>
        private static readonly Dictionary<byte/*informationObjectAddressStructureLength*/, string/*description*/> informationObjectAddressStructureByteLengthCollection =
            new Dictionary<byte, string>
            {
                { 1, "1" },
                { 2, "2" },
                { 3, "3" },
            };

        public Dictionary<byte, string> InformationObjectAddressStructureByteLengthCollection
        {
            get { return informationObjectAddressStructureByteLengthCollection; }
        }

        private static readonly Dictionary<byte/*reasonStructureByteLength*/, string/*description*/> reasonStructureByteLengthCollection =
            new Dictionary<byte, string>
            {
                { 1, "1" },
                { 2, "2" },
            };

        public Dictionary<byte, string> ReasonStructureByteLengthCollection
        {
            get { return reasonStructureByteLengthCollection; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The defaults of 2, 3 and 2 bytes for the three lengths below each match a key in the
        /// corresponding dictionary above.
        /// </summary>
        private byte asduAddressStructureLength = 2;
        public byte AsduAddressStructureLength
        {
            get { return asduAddressStructureLength; }
            set { Set(ref asduAddressStructureLength, value); }
        }

        private byte informationObjectAddressStructureLength = 3;
        public byte InformationObjectAddressStructureLength
        {
            get { return informationObjectAddressStructureLength; }
            set { Set(ref informationObjectAddressStructureLength, value); }
        }

        private byte reasonStructureLength = 2;
        public byte ReasonStructureLength
        {
            get { return this.reasonStructureLength; }
            set { this.Set(ref this.reasonStructureLength, value); }
        }

        #endregion

        #region Constructor

        protected LinkIEC60870ViewModel()
            : base()
        {
        }

        #endregion
    }
}
