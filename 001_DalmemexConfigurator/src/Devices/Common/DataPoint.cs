/*
 * Base view model for a device data point. It holds a one-byte data type, an index, and a list of
 * linked signals with one of them selected. It also exposes a Data value whose storage subclasses
 * supply through GetData and SetData. Changing DataType raises DataTypeChangedEvent and then
 * refreshes the DataTypeStr binding. Disposal clears the selection and disposes the listed signals
 * before emptying the list. GetBytesFromConfig packs the source type and data type into a
 * DataPointEntry and converts it to bytes through Utility.GetBytes.
 */
using System;
using System.Collections.ObjectModel;
using Dalmemex.Common;
using Dalmemex.Common.IEC60870;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Devices.Common
{
    public abstract class DataPoint : CfgViewModelBase, IDataPoint
    {
        private ISignal selectedSignal;
        private byte dataType;
        private ushort dataPointIdx;

        public event EventHandler<DataTypeChangedEventArgs> DataTypeChangedEvent;

        public abstract DataSourceType DataSourceType { get; }

        public abstract void AddSignal(ILink link);

        protected abstract object GetData();

        protected abstract void SetData(object data);

        public object Data
        {
            get { return this.GetData(); }
            set { this.SetData(value); }
        }

        public virtual byte DataType
        {
            get
            {
                return dataType;
            }

            set
            {
                // The guard means that assigning the type already held raises neither the event
                // nor the property notification.
                if (dataType != value)
                {
                    dataType = value;
                    // The field is stored before the event fires, so handlers that read DataType
                    // already see the new value.
                    OnDataTypeChangedEvent(new DataTypeChangedEventArgs(this, value));
                    this.NotifyOfPropertyChange(() => this.DataTypeStr);
                }
            }
        }

        public virtual string DataTypeStr
        {
            get
            {
                return DataType.ToString();
            }
        }

        public ushort DataPointIdx
        {
            get { return dataPointIdx; }
            set { Set(ref dataPointIdx, value); }
        }

        public ISignal SelectedSignal
        {
            get
            {
                return this.selectedSignal;
            }

            set
            {
                Set(ref selectedSignal, value);
            }
        }

        public ObservableCollection<ISignal> SignalList { get; private set; } = new ObservableCollection<ISignal>();

        protected DataPoint(byte dataType)
        {
            // The field is written directly, so building a point never raises
            // DataTypeChangedEvent.
            this.dataType = dataType;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Any exception thrown while disposing a signal is swallowed. The later signals
                // may then stay undisposed and the list uncleared, but base disposal still runs.
                try
                {
                    // The selection is dropped first so it no longer refers to a signal that is
                    // about to be disposed.
                    SelectedSignal = null;
                    foreach (var signal in this.SignalList)
                    {
                        signal.Dispose();
                    }
                    this.SignalList.Clear();
                }
                catch
                {
                    // ignored
                }
            }
            base.Dispose(disposing);
        }

        protected void OnDataTypeChangedEvent(DataTypeChangedEventArgs e)
        {
            this.DataTypeChangedEvent?.Invoke(this, e);
        }

        public virtual void RemoveSignal(ILink link)
        {
            Dalmemex.Common.ThrowIf.Argument.IsNull(link, "link");
            // Only the first signal whose Link is the same reference is removed. The loop breaks
            // right after Remove, so the collection is never enumerated after it has been
            // modified.
            foreach (var signal in SignalList)
            {
                if (signal.Link == link)
                {
                    this.SignalList.Remove(signal);
                    break;
                }
            }
        }

        public void RemoveAllSignals()
        {
            // Unlike Dispose, this leaves the removed signals undisposed.
            this.SignalList.Clear();
        }

        public virtual byte[] GetBytesFromConfig()
        {
            DataPointEntry dataPointEntry;
            byte additionalProperties = 0;
            // DataSourceType fills bits 16 and up, and the other terms are zero. For example,
            // source type 2 gives the id 0x00020000, and source type 0 gives 0.
            uint id = Convert.ToUInt32(0
                | (((int)this.DataSourceType) << 16)
                | (0)
                | (additionalProperties)
                );
            dataPointEntry.Id = id;
            dataPointEntry.AreaType = 0;
            dataPointEntry.DataType = this.DataType;
            dataPointEntry.Offset = 0;
            dataPointEntry.AdditionalProperties = 0;
            // Sixteen zero bytes fill the reserved area of the entry layout.
            dataPointEntry.Reserved = new byte[16];
            return Utility.GetBytes(dataPointEntry);
        }
    }
}
