/*
 * Describes a signal mapped to an Isagraf register, keeping a register address and an Isagraf data
 * type. GetBytesFromConfig packs these values into a task entry byte array. The SignalITI,
 * SignalMFI, SignalSCO and SignalSPI Create methods return this type for any ILinkIsagraf link,
 * whatever the signal kind.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Caliburn.Micro;

using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CPU2.Signals
{
    internal sealed class SignalIsagrafViewModel : SignalBaseViewModel, IIsagrafSignal
    {
        #region Свойства

        private ushort registerAddress;

        /// <summary>
        /// A single static table shared by every instance, mapping each of the three data types to
        /// its display text.
        /// </summary>
        private static readonly Dictionary<IsagrafDataType, string> isaDataTypeCollection = new Dictionary<IsagrafDataType, string>
        {
            { IsagrafDataType.Boolean, "Boolean" },
            { IsagrafDataType.Integer, "Integer" },
            { IsagrafDataType.Real, "Real" },
        };
        public Dictionary<IsagrafDataType, string> IsaDataTypeCollection
        {
            get { return isaDataTypeCollection; }
        }

        #endregion // Свойства

        #region IIsagrafSignal
        
        /// <summary>
        /// Always reports true and drops any assigned value, so every Isagraf signal counts as in
        /// use.
        /// </summary>
        public bool InUse { get { return true; } set {} }

        public ushort RegisterAddress
        {
            get { return registerAddress; }
            set { Set(ref registerAddress, value); }
        }

        /// <summary>
        /// Defaults to Boolean, so a new signal serializes as Boolean until the type is changed.
        /// </summary>
        private IsagrafDataType isaDataType = IsagrafDataType.Boolean;

        public IsagrafDataType IsaDataType
        {
            get { return isaDataType; }
            set { Set(ref isaDataType, value); }
        }

        #endregion // IIsagrafSignal

        #region .ctor

        public SignalIsagrafViewModel(ILink link)
            : base(link)
        { }
        #endregion // .ctor

        #region SignalBaseViewModel

        /// <summary>
        /// Copies the data point index, the register address and the data type into a
        /// TaskIsagrafSignalEntry, then returns Utility.GetBytes of that entry. For example,
        /// register 40 with type Real gives Address 40 and IsaDataType equal to
        /// (byte)IsagrafDataType.Real. The cast stores the enum's numeric value as a single byte,
        /// and a null dataPoint throws when its index is read.
        /// </summary>
        public override byte[] GetBytesFromConfig(IDataPoint dataPoint)
        {
            return
                Utility.GetBytes(
                    new TaskIsagrafSignalEntry
                    {
                        DataPointId = dataPoint.DataPointIdx,
                        Address = this.RegisterAddress,
                        IsaDataType = (byte)this.IsaDataType,
                    });
        }
        #endregion // SignalBaseViewModel
    } // class SignalIsagrafViewModel
} // namespace Dalmemex.Configurator.Devices.CPU2.Signals
