/*
 * Speaks Modbus RTU to a device through a ModbusTransport: each public call builds the request
 * data, and the reply data passes back through Transact, Exchange and ReplyData. Service wraps the
 * maker's services in one function as [service][payload], and Transact can route any request
 * through a host to a module behind it by wrapping it in a Route request. Exchange frames the
 * request with a CRC, then holds a lock while it writes and reads with retries. Every check on
 * length, address, CRC, function and echoed fields fails with ModbusException, so callers see one
 * exception type for protocol errors.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Modbus.Helpers;
using Dalmemex.Modbus.Transport;

namespace Dalmemex.Modbus.Device
{
    /// <summary>
    /// Modbus RTU master: standard functions and the maker's services (codes and layouts in ModbusServiceCodes).
    /// One request at a time per master; every failure is a ModbusException.
    /// </summary>
    public class ModbusMaster : ModbusDevice
    {
        /// <summary>
        /// The register read limit of function 3 and the register write limit of function 16, so
        /// larger requests are split into chunks.
        /// </summary>
        private const int MaxReadCount = 125;
        private const int MaxWriteCount = 123;

        /// <summary>
        /// Guards the transport, so that concurrent calls do not interleave frames on the line.
        /// </summary>
        private readonly object sync = new object();

        internal ModbusMaster(ModbusTransport transport)
            : base(transport)
        {
        }

        /// <summary>
        /// Device info of the device at the other end of the link: [type hi][type lo][version text].
        /// </summary>
        public byte[] GetVer()
        {
            // Always addressed to the host, with no module routing and no payload.
            return Service(ModbusServiceCodes.HostAddress, null, ModbusServiceCodes.DeviceInfo, null);
        }

        /// <summary>
        /// Address -> code of the modules the host found on its bus in [startAddress, startAddress + count).
        /// </summary>
        public Dictionary<byte, byte> GetIDs(byte startAddress, byte count)
        {
            // The reply holds [address][code] pairs; an odd length cannot be split into pairs and
            // is rejected.
            var reply = Service(ModbusServiceCodes.HostAddress, null, ModbusServiceCodes.GetIds, new[] { startAddress, count });
            if (reply.Length % 2 != 0)
            {
                throw Malformed(ModbusServiceCodes.HostAddress);
            }

            var ids = new Dictionary<byte, byte>();
            for (int i = 0; i < reply.Length; i += 2)
            {
                // A repeated address keeps the code of its last pair.
                ids[reply[i]] = reply[i + 1];
            }

            return ids;
        }

        public void ModuleGetId(byte hostAddress, byte usoAddress, out byte ver)
        {
            // Returns byte 1 of the function 17 identification data, taken from the module routed
            // through the host.
            ver = ReportSlaveId(hostAddress, usoAddress)[1];
        }

        public void RelaySetConfigurationAddress(byte hostAddress, byte usoAddress, byte configurationAddress)
        {
            Service(hostAddress, usoAddress, ModbusServiceCodes.RelaySetConfigAddress, new[] { configurationAddress });
        }

        public byte[] RelayGetConfigurationAddress(byte hostAddress, byte usoAddress)
        {
            return Service(hostAddress, usoAddress, ModbusServiceCodes.RelayGetConfigAddress, null);
        }

        public int ModuleGetDeviceIntParam(byte hostAddress, byte usoAddress, ushort param)
        {
            // The parameter number is sent little-endian, low byte first.
            var reply = Service(hostAddress, usoAddress, ModbusServiceCodes.GetDeviceIntParam, new[] { (byte)param, (byte)(param >> 8) });
            if (reply.Length != 4)
            {
                throw Malformed(usoAddress);
            }

            // Exactly 4 reply bytes are required; BitConverter reads them in the machine's byte
            // order.
            return BitConverter.ToInt32(reply, 0);
        }

        public void DetectExStart()
        {
            Service(ModbusServiceCodes.HostAddress, null, ModbusServiceCodes.DetectStart, null);
        }

        /// <summary>
        /// Rescan progress of the host, 0..100.
        /// </summary>
        public byte DetectExPoll()
        {
            // Exactly one progress byte is required.
            var reply = Service(ModbusServiceCodes.HostAddress, null, ModbusServiceCodes.DetectPoll, null);
            if (reply.Length != 1)
            {
                throw Malformed(ModbusServiceCodes.HostAddress);
            }

            return reply[0];
        }

        /// <summary>
        /// Device clock as a SYSTEMTIME (8 little-endian words).
        /// </summary>
        public byte[] GetTime(byte slaveAddress)
        {
            return Service(slaveAddress, null, ModbusServiceCodes.GetTime, null);
        }

        public byte[] GetAppIdEx(byte slaveAddress)
        {
            return Service(slaveAddress, null, ModbusServiceCodes.GetAppId, null);
        }

        public byte[] GetModuleStates(byte slaveAddress, byte moduleAddress, byte count)
        {
            return Service(slaveAddress, null, ModbusServiceCodes.GetModuleStates, new[] { moduleAddress, count });
        }

        public byte[] CmdDataPoint(byte slaveAddress, byte[] request)
        {
            return Service(slaveAddress, null, ModbusServiceCodes.DataPoint, request);
        }

        public void RebootDevice(byte slaveAddress)
        {
            Service(slaveAddress, null, ModbusServiceCodes.Reboot, null);
        }

        /// <summary>
        /// Reads a configuration item; false when the device does not have it.
        /// </summary>
        public bool ReadConfig(byte slaveAddress, byte item, out ushort[] value)
        {
            // The reply is a sequence of 16-bit words read with BitConverter; an empty reply means
            // the item is absent and yields an empty array and false.
            var reply = Service(slaveAddress, null, ModbusServiceCodes.ReadConfig, new[] { item });
            if (reply.Length % 2 != 0)
            {
                throw Malformed(slaveAddress);
            }

            value = new ushort[reply.Length / 2];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = BitConverter.ToUInt16(reply, i * 2);
            }

            return value.Length != 0;
        }

        /// <summary>
        /// [n][n configuration bytes from offset]; n = 0 at the end.
        /// </summary>
        public byte[] GetConfigPart(byte slaveAddress, ushort offset)
        {
            var reply = Service(slaveAddress, null, ModbusServiceCodes.GetConfigPart, new[] { (byte)offset, (byte)(offset >> 8) });
            // The reply must be a count byte followed by exactly that many bytes: [3][a][b][c]
            // passes, while [3][a][b] throws.
            if (reply.Length == 0 || reply.Length != reply[0] + 1)
            {
                throw Malformed(slaveAddress);
            }

            return reply;
        }

        public void PutConfigPart(byte slaveAddress, ushort offset, byte count, byte[] data)
        {
            // Builds [offset lo][offset hi][count][count data bytes]; data must hold at least
            // count bytes, otherwise Buffer.BlockCopy throws ArgumentException before anything is
            // sent.
            var payload = new byte[count + 3];
            payload[0] = (byte)offset;
            payload[1] = (byte)(offset >> 8);
            payload[2] = count;
            Buffer.BlockCopy(data, 0, payload, 3, count);
            Service(slaveAddress, null, ModbusServiceCodes.PutConfigPart, payload);
        }

        public void UpdateModuleConfig(byte slaveAddress)
        {
            Service(slaveAddress, null, ModbusServiceCodes.UpdateModuleConfig, null);
        }

        /// <summary>
        /// FC03 in requests of at most 125 registers; usoAddress routes through the host at slaveAddress.
        /// </summary>
        internal ushort[] ReadHolding(byte slaveAddress, byte? usoAddress, ushort startAddress, int count)
        {
            var values = new ushort[count];
            // count 300 is read as 125 + 125 + 50 registers in three requests; count 0 sends no
            // request and returns an empty array.
            for (int done = 0; done < count; done += MaxReadCount)
            {
                int n = Math.Min(MaxReadCount, count - done);
                // The start address is cast to ushort, so it wraps past 65535.
                var start = (ushort)(startAddress + done);
                var reply = Transact(slaveAddress, usoAddress, ModbusServiceCodes.ReadHoldingRegisters,
                    new[] { (byte)(start >> 8), (byte)start, (byte)(n >> 8), (byte)n });
                // The reply must be [byte count = 2n] followed by 2n bytes.
                if (reply.Length != 1 + 2 * n || reply[0] != 2 * n)
                {
                    throw Malformed(usoAddress ?? slaveAddress);
                }

                for (int i = 0; i < n; i++)
                {
                    // Registers arrive big-endian, high byte first.
                    values[done + i] = (ushort)(reply[1 + 2 * i] << 8 | reply[2 + 2 * i]);
                }
            }

            return values;
        }

        internal void WriteSingle(byte slaveAddress, byte? usoAddress, ushort registerAddress, ushort value)
        {
            var request = new[] { (byte)(registerAddress >> 8), (byte)registerAddress, (byte)(value >> 8), (byte)value };
            var reply = Transact(slaveAddress, usoAddress, ModbusServiceCodes.WriteSingleRegister, request);
            // The reply must be 4 bytes and echo the register address.
            if (reply.Length != 4 || reply[0] != request[0] || reply[1] != request[1])
            {
                throw Malformed(usoAddress ?? slaveAddress);
            }
        }

        /// <summary>
        /// FC16 in requests of at most 123 registers.
        /// </summary>
        internal void WriteMultiple(byte slaveAddress, byte? usoAddress, ushort startAddress, IList<ushort> values)
        {
            for (int done = 0; done < values.Count; done += MaxWriteCount)
            {
                int n = Math.Min(MaxWriteCount, values.Count - done);
                var start = (ushort)(startAddress + done);
                var request = new byte[5 + 2 * n];
                request[0] = (byte)(start >> 8);
                request[1] = (byte)start;
                // request[2], the high byte of the register count, stays 0 because n is at most
                // 123.
                request[3] = (byte)n;
                request[4] = (byte)(2 * n);
                for (int i = 0; i < n; i++)
                {
                    request[5 + 2 * i] = (byte)(values[done + i] >> 8);
                    request[6 + 2 * i] = (byte)values[done + i];
                }

                var reply = Transact(slaveAddress, usoAddress, ModbusServiceCodes.WriteMultipleRegisters, request);
                // The reply must echo the start address and the low byte of the count.
                if (reply.Length != 4 || reply[0] != request[0] || reply[1] != request[1] || reply[3] != n)
                {
                    throw Malformed(usoAddress ?? slaveAddress);
                }
            }
        }

        internal Dictionary<ushort, List<ushort>> ReadBlocks(byte slaveAddress, byte? usoAddress, Dictionary<ushort, byte> startAndCount)
        {
            var result = new Dictionary<ushort, List<ushort>>();
            foreach (var block in startAndCount)
            {
                // Each block is a separate ReadHolding call; a byte count of at most 255 makes at
                // most three requests per block.
                result[block.Key] = new List<ushort>(ReadHolding(slaveAddress, usoAddress, block.Key, block.Value));
            }

            return result;
        }

        internal void WriteBlocks(byte slaveAddress, byte? usoAddress, Dictionary<ushort, List<ushort>> startAndValues)
        {
            foreach (var block in startAndValues)
            {
                WriteMultiple(slaveAddress, usoAddress, block.Key, block.Value);
            }
        }

        /// <summary>
        /// FC17 reply data after the byte count: [address][family]...
        /// </summary>
        internal byte[] ReportSlaveId(byte slaveAddress, byte? usoAddress)
        {
            // Function 17 carries no request data; the reply starts with a byte count that must
            // equal the rest of the reply, and at least 2 bytes of data are required.
            var reply = Transact(slaveAddress, usoAddress, ModbusServiceCodes.ReportSlaveId, new byte[0]);
            if (reply.Length < 3 || reply[0] != reply.Length - 1)
            {
                throw Malformed(usoAddress ?? slaveAddress);
            }

            var id = new byte[reply.Length - 1];
            Buffer.BlockCopy(reply, 1, id, 0, id.Length);
            return id;
        }

        /// <summary>
        /// One of the maker's services: [service][payload] both ways; returns the reply payload.
        /// </summary>
        internal byte[] Service(byte slaveAddress, byte? usoAddress, byte service, byte[] payload)
        {
            // A null payload is sent as the bare service byte.
            payload = payload ?? new byte[0];
            var request = new byte[payload.Length + 1];
            request[0] = service;
            Buffer.BlockCopy(payload, 0, request, 1, payload.Length);
            var reply = Transact(slaveAddress, usoAddress, ModbusServiceCodes.Service, request);
            // The reply must repeat the service byte, which is then stripped.
            if (reply.Length < 1 || reply[0] != service)
            {
                throw Malformed(usoAddress ?? slaveAddress);
            }

            var result = new byte[reply.Length - 1];
            Buffer.BlockCopy(reply, 1, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Sends function + data to slaveAddress, or routed through the host at slaveAddress to usoAddress; returns the reply data.
        /// </summary>
        private byte[] Transact(byte slaveAddress, byte? usoAddress, byte function, byte[] data)
        {
            if (usoAddress == null)
            {
                var direct = Exchange(slaveAddress, function, data);
                // A direct frame is [address][function][data][CRC lo/hi], so the PDU begins at 1
                // and spans Length - 3 bytes.
                return ReplyData(slaveAddress, function, direct, 1, direct.Length - 3);
            }

            // Routing wraps the request as [module address][function][data] inside a Route request
            // to the host.
            var routed = new byte[data.Length + 2];
            routed[0] = usoAddress.Value;
            routed[1] = function;
            Buffer.BlockCopy(data, 0, routed, 2, data.Length);
            var outer = Exchange(slaveAddress, ModbusServiceCodes.Route, routed);
            // The host's reply data must start with the module address, followed by the module's
            // own function byte and data, which are unpacked a second time.
            var reply = ReplyData(slaveAddress, ModbusServiceCodes.Route, outer, 1, outer.Length - 3);
            if (reply.Length < 2 || reply[0] != usoAddress.Value)
            {
                throw Malformed(usoAddress.Value);
            }

            return ReplyData(usoAddress.Value, function, reply, 1, reply.Length - 1);
        }

        /// <summary>
        /// One request frame out, one whole reply frame with the right address and CRC back, with retries.
        /// </summary>
        private byte[] Exchange(byte slaveAddress, byte function, byte[] data)
        {
            // A frame is [address][function][data][2 CRC bytes]; the CRC covers everything before
            // its own two bytes.
            var frame = new byte[data.Length + 4];
            frame[0] = slaveAddress;
            frame[1] = function;
            Buffer.BlockCopy(data, 0, frame, 2, data.Length);
            var crc = ModbusUtility.CalculateCrc(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = crc[0];
            frame[frame.Length - 1] = crc[1];

            lock (sync)
            {
                ModbusException error = null;
                // Makes Retries + 1 attempts; only ModbusException is caught and retried, so any
                // other exception leaves at once.
                for (int attempt = 0; attempt <= Transport.Retries; attempt++)
                {
                    try
                    {
                        // Drops leftover input, such as a late reply to an earlier attempt, so it
                        // is not taken as the answer to this frame.
                        Transport.DiscardInput();
                        Transport.Write(frame);
                        var reply = Transport.ReadFrame();
                        // A reply under 4 bytes gets -1, which never matches and so fails; a
                        // FrameLength result of 0 skips the length check.
                        int length = reply.Length < 4 ? -1 : ModbusTransport.FrameLength(reply, reply.Length);
                        if (length != 0 && length != reply.Length)
                        {
                            throw Malformed(slaveAddress);
                        }

                        if (!ModbusTransport.CrcOk(reply, reply.Length))
                        {
                            throw new ModbusException(string.Format("Device {0}: reply CRC mismatch", slaveAddress));
                        }

                        if (reply[0] != slaveAddress)
                        {
                            throw Malformed(slaveAddress);
                        }

                        return reply;
                    }
                    catch (ModbusException ex)
                    {
                        error = ex;
                    }
                }

                // After the last attempt fails, the error of that attempt is thrown.
                throw error;
            }
        }

        /// <summary>
        /// The data after the function byte of a reply PDU at buffer[offset..offset+count); an exception reply throws.
        /// </summary>
        private static byte[] ReplyData(byte address, byte function, byte[] buffer, int offset, int count)
        {
            if (count < 1)
            {
                throw Malformed(address);
            }

            // An exception reply has the function byte with bit 7 set, for example 0x83 for
            // function 3, followed by the exception code, shown as 0 when missing.
            if (buffer[offset] == (function | 0x80))
            {
                throw new ModbusException(string.Format("Device {0}: exception {1} to function 0x{2:X2}",
                    address, count > 1 ? buffer[offset + 1] : 0, function));
            }

            if (buffer[offset] != function)
            {
                throw Malformed(address);
            }

            // Strips the function byte; a PDU holding only the function byte gives an empty array.
            var data = new byte[count - 1];
            Buffer.BlockCopy(buffer, offset + 1, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The exception is only created here, and the callers throw it.
        /// </summary>
        private static ModbusException Malformed(byte address)
        {
            return new ModbusException(string.Format("Device {0}: malformed reply", address));
        }
    }
}
