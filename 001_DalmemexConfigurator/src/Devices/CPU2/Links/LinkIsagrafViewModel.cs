/*
 * Converts this Isagraf link's part of a configuration to a binary image and back. Writing takes,
 * from each data point, the first signal bound to this link and lets the signal serialise itself.
 * A header with the entry count goes in front, and a CRC over the body is then stamped into the
 * header. Reading parses the header, slices out the fixed-size entries that follow, and writes
 * each entry's address and data type back into the matching data point's signal.
 */
namespace Dalmemex.Configurator.Devices.CPU2.Links
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.IO;
    using Dalmemex.Configurator.Devices.Common;
    using Dalmemex.Common;
    using Dalmemex.Modbus.Helpers;
    using Dalmemex.Configurator.Common;

    class LinkIsagrafViewModel : LinkBaseViewModel, ILinkIsagraf
    {
        public override LinkType Type
        {
            get { return LinkType.Isagraf; }
        }

        public LinkIsagrafViewModel()
            : base()
        {
            this.Name = "LinkIsagraf";
        }

        public override byte[] GetBytesFromConfig(List<IDataPoint> dataPointList)
        {
            byte[] result = new byte[0];

            TaskIsagrafConfig taskIsagrafConfig = new TaskIsagrafConfig();
            
            List<TaskIsagrafSignalEntry> taskIsagrafSignalEntryList = new List<TaskIsagrafSignalEntry>();

            foreach (IDataPoint dataPoint in dataPointList)
            {
                foreach (ISignal signal in dataPoint.SignalList)
                {
                    // This is a reference comparison with this link. The break means a data point
                    // adds at most one entry, even if several of its signals use this link.
                    // Example: three data points, two of which have a linked signal, give
                    // NumberOfSignals 2.
                    if (signal.Link == this)
                    {
                        TaskIsagrafSignalEntry taskIsagrafSignalEntry = Utility.FromBytes<TaskIsagrafSignalEntry>(signal.GetBytesFromConfig(dataPoint));

                        taskIsagrafSignalEntryList.Add(taskIsagrafSignalEntry);

                        break;
                    }
                }
            }

            taskIsagrafConfig.NumberOfSignals = Convert.ToUInt16(taskIsagrafSignalEntryList.Count);

            taskIsagrafConfig.Reserved = new UInt16[16];
            
            using (var memoryStream = new MemoryStream())
            {
                var binaryWriter = new BinaryWriter(memoryStream);

                binaryWriter.Write(taskIsagrafConfig.GetBytes());

                foreach (TaskIsagrafSignalEntry taskIsagrafSignalEntry in taskIsagrafSignalEntryList)
                {
                    binaryWriter.Write(taskIsagrafSignalEntry.GetBytes());
                }

                // The CRC covers every byte after the first Marshal.SizeOf(ConfigFileHeader)
                // bytes, including every entry, so it can only be computed after all entries are
                // written.
                int headerLength = Marshal.SizeOf(typeof(ConfigFileHeader));
                
                var crc = ModbusUtility.CalculateCrc(memoryStream.ToArray(), 
                                                     headerLength, 
                                                     Convert.ToInt32(memoryStream.Length - headerLength));

                // Seeking back to offset 4 and writing overwrites header bytes in place rather
                // than appending.
                binaryWriter.Seek(4, SeekOrigin.Begin);

                binaryWriter.Write(crc);

                int length = Convert.ToInt32(memoryStream.Length);

                Array.Resize<byte>(ref result, length);

                Buffer.BlockCopy(memoryStream.ToArray(), 0, result, 0, length);
            }

            return result;
        }

        public override bool SetConfigFromBytes(byte[] cfg, List<IDataPoint> dataPointList)
        {
            TaskIsagrafConfig taskIsagrafConfig = Utility.FromBytes<TaskIsagrafConfig>(cfg);

            // Entries start right after the marshalled header and are read back to back at a fixed
            // stride. A cfg shorter than the header plus NumberOfSignals entries makes BlockCopy
            // throw.
            int index = Marshal.SizeOf(typeof(TaskIsagrafConfig));
            
            List<TaskIsagrafSignalEntry> taskIsagrafSignalEntryList = new List<TaskIsagrafSignalEntry>();

            for (int counter = 0; counter < taskIsagrafConfig.NumberOfSignals; counter++)
            {
                Byte[] taskIsagrafSignalEntryBytes = new Byte[Marshal.SizeOf(typeof(TaskIsagrafSignalEntry))];

                Buffer.BlockCopy(cfg, index, taskIsagrafSignalEntryBytes, 0, Marshal.SizeOf(typeof(TaskIsagrafSignalEntry)));

                index += Marshal.SizeOf(typeof(TaskIsagrafSignalEntry));

                TaskIsagrafSignalEntry taskIsagrafSignalEntry = Utility.FromBytes<TaskIsagrafSignalEntry>(taskIsagrafSignalEntryBytes);

                taskIsagrafSignalEntryList.Add(taskIsagrafSignalEntry);
            }

            // Entries whose DataPointId matches no DataPointIdx are ignored. For a match, only the
            // first signal on this link is updated, which mirrors how GetBytesFromConfig picks one
            // signal per data point.
            foreach (TaskIsagrafSignalEntry item in taskIsagrafSignalEntryList)
            {
                foreach (IDataPoint dataPoint in dataPointList)
                {
                    if (item.DataPointId == dataPoint.DataPointIdx)
                    {
                        foreach (ISignal signal in dataPoint.SignalList)
                        {
                            if (signal.Link == this)
                            {
                                (signal as IIsagrafSignal).RegisterAddress = item.Address;
                                (signal as IIsagrafSignal).IsaDataType =
                                    (IsagrafDataType)item.IsaDataType;

                                break;
                            }
                        }
                    }
                }
            }

            // True is returned whenever nothing threw; unmatched entries are not reported.
            return true;
        }

        public override void ShowSummaryInfo()
        {
        }
    }
}
