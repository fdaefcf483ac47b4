/*
 * A named, typed data point holding the signals tied to it; AddSignal and RemoveSignal take a link
 * rather than a signal, and GetBytesFromConfig yields its binary record.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface IDataPoint
    {
        string                  Name                { get; set; }
        byte                    DataType            { get; set; }
        object                  Data                { get; }
        Dalmemex.Common.IEC60870.DataSourceType DataSourceType { get; }

        System.Collections.ObjectModel.ObservableCollection<Dalmemex.Configurator.Devices.Common.ISignal> SignalList
        {
            get;
        }

        event EventHandler<DataTypeChangedEventArgs> DataTypeChangedEvent;

        void AddSignal(ILink link);
        void RemoveSignal(ILink link);
        void RemoveAllSignals();

        /// <summary>
        /// 16 bits wide, the same as the DataPointId fields of SignalEntry and the task signal
        /// entries.
        /// </summary>
        UInt16                  DataPointIdx        { get; set; }

        byte[]                  GetBytesFromConfig();
    }
}
