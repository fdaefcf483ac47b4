using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using Dalmemex.Common;
using Dalmemex.Configurator.Common;
using Dalmemex.ZBUS;
using Dalmemex.ZBUS.Device;

namespace Dalmemex.Configurator.Devices.Common.ZBus
{
    /// <summary>
    /// Slave station of a ZBus master task. Its configuration is the ZBus slave record, the
    /// parameter block (standard parameters, then the redundancy and special blocks) and the I/O
    /// configuration built from the module descriptors; online it talks to the slave through
    /// connection.ZBusMaster.
    /// </summary>
    internal abstract class ZBusSlaveViewModel : DeviceBaseViewModel, IDataPointSource
    {
        private bool prmStructure;
        private bool redundancySupp;
        private bool redundantReq;

        /// <summary>
        /// I/O module descriptors: bits 15-14 direction, bits 13-8 count minus one, bits 7-0 data
        /// type.
        /// </summary>
        protected List<ushort> modules = new List<ushort>();

        /// <summary>
        /// Input and output image sizes in bytes.
        /// </summary>
        protected byte iDataSize;
        protected byte qDataSize;

        /// <summary>
        /// Slots and their indexes served through the slot service.
        /// </summary>
        protected List<Slot> slotIndexList = new List<Slot>();

        public ObservableCollection<DataPointMy> DataPointList { get; } = new ObservableCollection<DataPointMy>();

        public List<IDataPointSource> DataPointSourceList { get; } = new List<IDataPointSource>();

        public virtual byte DiagDataSize
        {
            get { return 6; }
        }

        /// <summary>
        /// Parameter blocks follow the standard parameters.
        /// </summary>
        public bool PrmStructure
        {
            get { return prmStructure; }
            set { Set(ref prmStructure, value); }
        }

        public bool RedundancySupp
        {
            get { return redundancySupp; }
            set { Set(ref redundancySupp, value); }
        }

        public bool RedundantReq
        {
            get { return redundantReq; }
            set { Set(ref redundantReq, value); }
        }

        protected ZBusSlaveViewModel()
        {
        }

        /// <summary>
        /// Builds the slave view model of the type named in the record's standard parameters.
        /// </summary>
        public static ZBusSlaveViewModel Create(byte[] cfg)
        {
            int cfgSize = Marshal.SizeOf(typeof(ZBusSlaveCfg));
            ushort type = BitConverter.ToUInt16(cfg, cfgSize);

            return (ZBusSlaveViewModel)DeviceViewModelFactory.Create((DeviceType)type, cfg);
        }

        public List<IDataPoint> GetDataPointList()
        {
            return DataPointSourceList.SelectMany(source => source.GetDataPointList()).ToList();
        }

        /// <summary>
        /// Reads the slave's parameters, then hands the master its I/O configuration: the master
        /// sizes the input and output images from it, and exchanges no data without it.
        /// </summary>
        public override bool Connect(IConnection connection)
        {
            Address = connection.ModbusAddress;

            return ReadConfigFromDevice(connection) && connection.ZBusMaster.SetSlaveCfg(Address, SerializeCfg());
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// Reads the diagnostic data; a station that answers shows online.
        /// </summary>
        public override bool ReadData()
        {
            byte[] diag;
            bool status = shell.Connection.ZBusMaster.ReadSlaveDiag(Address, out diag);

            OnlineStatus = (status && (diag[0] & (byte)DiagByte1Bits.StationNonExistent) == 0) ? (int)Enums.OnlineStatusValue.Online : (int)Enums.OnlineStatusValue.Offline;

            return status;
        }

        public override bool ReadConfigFromDevice(IConnection connection)
        {
            return ReadConfigFromDeviceAsync(connection).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the slave's parameter block back and applies it.
        /// </summary>
        protected new virtual Task<bool> ReadConfigFromDeviceAsync(IConnection connection)
        {
            byte[] prm;
            if (connection.ZBusMaster.GetSlavePrm(Address, out prm) != ZBusMasterStatus.OK || prm == null)
            {
                return Task.FromResult(false);
            }

            DeserializePrm(prm);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Hands the parameter block and the I/O configuration to the master, which restarts the
        /// slave with them.
        /// </summary>
        public override bool WriteConfigToDevice(IConnection connection)
        {
            connection.ZBusMaster.SetSlavePrm(Address, SerializePrm());
            connection.ZBusMaster.SetSlaveCfg(Address, SerializeCfg());

            shell.Logger.Info("Конфигурация успешно отправлена");
            return true;
        }

        /// <summary>
        /// Special parameter block: header (length including the header, type 0x81) and data.
        /// </summary>
        protected virtual byte[] SerializeSpecPrm()
        {
            return new byte[0];
        }

        /// <summary>
        /// Receives the special parameter block's data without its header.
        /// </summary>
        protected virtual void DeserializeSpecPrm(byte[] data)
        {
        }

        protected byte[] SerializePrm()
        {
            byte status = (byte)ZBusSlaveStandartParamStatusBits.WdOn;
            if (PrmStructure)
            {
                status |= (byte)ZBusSlaveStandartParamStatusBits.PrmStructure;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Utility.GetBytes(new ZBusSlaveStandartParam
                    {
                        Type = (ushort)type,
                        Status = status,
                        WatchdogFact = 1000,
                        TSDRmin = 11,
                        Group = 0,
                        Reserved = new byte[4],
                    }));

                    if (PrmStructure)
                    {
                        if (RedundantReq)
                        {
                            writer.Write(Utility.GetBytes(new ZBusSlavePrmBlockRedundancy
                            {
                                Header = new ZBusSlavePrmBlockHeader
                                {
                                    Length = (byte)Marshal.SizeOf(typeof(ZBusSlavePrmBlockRedundancy)),
                                    Type = (byte)ZBusSlavePrmBlockType.Redund
                                },
                                OutputHoldTime = 0,
                                Reserved = new byte[4]
                            }));
                        }

                        writer.Write(SerializeSpecPrm());
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Walks the blocks after the standard parameters; a redundancy block means redundancy is
        /// requested, a special block goes to DeserializeSpecPrm.
        /// </summary>
        protected void DeserializePrm(byte[] prm)
        {
            int offset = Marshal.SizeOf(typeof(ZBusSlaveStandartParam));
            bool redundant = false;

            while (offset + 2 <= prm.Length)
            {
                byte length = prm[offset];
                byte blockType = prm[offset + 1];
                if (length < 2 || offset + length > prm.Length)
                {
                    break;
                }

                if (blockType == (byte)ZBusSlavePrmBlockType.Redund)
                {
                    redundant = true;
                }
                else if (blockType == (byte)ZBusSlavePrmBlockType.SpecPrm)
                {
                    byte[] data = new byte[length - 2];
                    Buffer.BlockCopy(prm, offset + 2, data, 0, data.Length);
                    DeserializeSpecPrm(data);
                }

                offset += length;
            }

            RedundantReq = redundant;
        }

        /// <summary>
        /// Module count, then one descriptor per module.
        /// </summary>
        protected byte[] SerializeCfg()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte)modules.Count);
                    foreach (ushort module in modules)
                    {
                        writer.Write(module);
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Slave record, then the parameter block, then the I/O configuration.
        /// </summary>
        public override byte[] Serialize()
        {
            byte[] prm = SerializePrm();
            byte[] ioCfg = SerializeCfg();

            ZBusSlaveCfg slaveCfg = new ZBusSlaveCfg
            {
                Address = Address,
                PrmSize = (byte)prm.Length,
                IOCfgSize = (byte)ioCfg.Length,
                QDataSize = qDataSize,
                IDataSize = iDataSize,
                DiagDataSize = DiagDataSize,
                MaxModule = (byte)modules.Count,
                RedundancySupp = Convert.ToByte(RedundancySupp),
                RedundancyReq = Convert.ToByte(RedundantReq),
                Reserved = new byte[8]
            };

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Utility.GetBytes(slaveCfg));
                    writer.Write(prm);
                    writer.Write(ioCfg);
                }

                return stream.ToArray();
            }
        }

        public override void Deserialize(byte[] data)
        {
            ThrowIf.Argument.IsNull(data, "data");

            int cfgSize = Marshal.SizeOf(typeof(ZBusSlaveCfg));
            ZBusSlaveCfg slaveCfg = Utility.FromBytes<ZBusSlaveCfg>(data);

            Address = slaveCfg.Address;

            byte[] prm = new byte[slaveCfg.PrmSize];
            Buffer.BlockCopy(data, cfgSize, prm, 0, prm.Length);
            DeserializePrm(prm);
        }

        public override XmlNode SerializeXml(XmlDocument document)
        {
            return SerializeDeviceXml(document);
        }
    }
}
