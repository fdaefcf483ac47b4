namespace Dalmemex.Modbus.Helpers
{
    /// <summary>
    /// The one table of function and service codes spoken by this library (and answered by the device stand-ins).
    /// Frames are Modbus RTU ADUs: [address][function][data...][crc lo][crc hi], CRC16 poly 0xA001 init 0xFFFF,
    /// on a serial port (8E1) or carried one per UDP datagram. The device reached directly answers at HostAddress.
    /// Standard functions keep the standard layouts (big-endian words). Inside the maker's services multi-byte
    /// values are little-endian. An exception reply is [address][function | 0x80][exception code].
    /// Services called without an address (GetVer(), GetIDs, DetectExStart/Poll) go to HostAddress, so every device
    /// answers HostAddress besides its own address. Services below go direct (Service) or to a module behind a host
    /// (Route wrapping Service), except FindItself, which goes to the host.
    /// </summary>
    public static class ModbusServiceCodes
    {
        /// <summary>Address of the device at the other end of the link (UDP host, single serial slave).</summary>
        public const byte HostAddress = 0xFD;

        // ---- standard functions ----

        /// <summary>FC03: req [start u16 BE][count u16 BE] (count 1..125) -> reply [byteCount][count x u16 BE].</summary>
        public const byte ReadHoldingRegisters = 0x03;
        /// <summary>FC06: req [reg u16 BE][value u16 BE] -> reply echoes the request.</summary>
        public const byte WriteSingleRegister = 0x06;
        /// <summary>FC16: req [start u16 BE][count u16 BE][byteCount][count x u16 BE] (count 1..123) -> reply [start][count].</summary>
        public const byte WriteMultipleRegisters = 0x10;
        /// <summary>FC17 Report Slave ID (GetID, ModuleGetId routed): req - -> reply [byteCount][slave address][family/ver][more bytes optional].
        /// Family: TADIO3 modules 120, relays 60, others DeviceType >> 8.</summary>
        public const byte ReportSlaveId = 0x11;

        // ---- the maker's functions ----

        /// <summary>Service function: req [service][payload...] -> reply [service][payload...]; an empty reply payload is an ack.
        /// A device that refuses answers an exception reply. On a serial line the reply ends where its CRC checks and the line goes quiet.</summary>
        public const byte Service = 0x41;
        /// <summary>IXL routing through a host (sent to HostAddress): req [module address][inner function][inner data...]
        /// -> reply [module address][inner reply function][inner reply data...] (an inner exception comes back as
        /// inner function | 0x80 + code). Inner PDUs are the same as direct ones (FC03/06/16/17, Service).
        /// A module that does not answer -> exception reply [Route | 0x80][GatewayTargetFailed].</summary>
        public const byte Route = 0x42;

        /// <summary>Exception code of a host whose routed module did not answer.</summary>
        public const byte GatewayTargetFailed = 0x0B;

        // ---- services (first data byte of a Service request and reply) ----

        /// <summary>GetVer() at HostAddress: req - -> reply [type hi][type lo][ASCII "ver;ver"...]
        /// (UDP search reads [0] alone as the device type; the serial single slave reads [0] as type hi).</summary>
        public const byte DeviceInfo = 0x01;
        /// <summary>CLP2 GetVer(module): req - -> reply [ASCII version text].</summary>
        public const byte Version = 0x02;
        /// <summary>GetModuleConfig: req - -> reply [config block] ([0] = low byte of the DeviceType).</summary>
        public const byte GetModuleConfig = 0x03;
        /// <summary>PutModuleConfig: req [config block] -> ack.</summary>
        public const byte PutModuleConfig = 0x04;
        /// <summary>ExchData: req [output bytes, may be empty] -> reply [input bytes].</summary>
        public const byte ExchData = 0x05;
        /// <summary>SetCalibr: req [calibration bytes, may be empty]; the (ch, type, adc) form sends [ch][type][adc u16] -> ack.</summary>
        public const byte SetCalibr = 0x06;
        /// <summary>GetCalibr: req [request bytes, may be empty] -> reply [calibration bytes].</summary>
        public const byte GetCalibr = 0x07;
        /// <summary>PutChannelConfig: req [cell][channel][cfg...] -> ack.</summary>
        public const byte PutChannelConfig = 0x08;
        /// <summary>PutCellConfig: req [cell][cfgType][cfgData...] -> ack.</summary>
        public const byte PutCellConfig = 0x09;
        /// <summary>UsoFindItselfVis, sent to HostAddress (not routed): req [module address] -> ack; the device with that
        /// address (itself or a module behind it) blinks its LEDs.</summary>
        public const byte FindItself = 0x0A;
        /// <summary>RebootDevice: req - -> ack (sent before the reboot).</summary>
        public const byte Reboot = 0x0B;
        /// <summary>GetTime: req - -> reply [SYSTEMTIME, 8 x u16: year, month, dayOfWeek, day, hour, minute, second, ms].</summary>
        public const byte GetTime = 0x0C;
        /// <summary>GetAppIdEx: req - -> reply [61-byte packed AppID].</summary>
        public const byte GetAppId = 0x0D;
        /// <summary>GetModuleStates: req [module address][count] -> reply [count state bytes] (bit 0 = module faulted).</summary>
        public const byte GetModuleStates = 0x0E;
        /// <summary>CmdDataPoint: req [point command bytes] -> reply [point reply bytes]
        /// (read: [0x00][first i32][count u8] -> [status][per point: forced u8, value 1/2/4 bytes] when status 0;
        /// force/release: [0x01][n][n x (u32 index|0x80000000 + value bytes | u32 index)] -> [status]).</summary>
        public const byte DataPoint = 0x0F;
        /// <summary>ReadConfig: req [item] -> reply [u16 LE words...]; no words = item unavailable (ReadConfig returns false).
        /// Item 1: [variant (byte-swapped)]; 2: [major<<8|minor][build (byte-swapped)]; 3: [unix seconds low16][high16].</summary>
        public const byte ReadConfig = 0x10;
        /// <summary>GetConfigPart: req [offset u16] -> reply [n][n config bytes from offset]; n = 0 = end.</summary>
        public const byte GetConfigPart = 0x11;
        /// <summary>PutConfigPart: req [offset u16][n][n bytes] -> ack.</summary>
        public const byte PutConfigPart = 0x12;
        /// <summary>UpdateModuleConfig (apply the parts put): req - -> ack.</summary>
        public const byte UpdateModuleConfig = 0x13;
        /// <summary>GetIDs (host internal bus): req [first address][count] -> reply pairs [address][code] of the modules found.</summary>
        public const byte GetIds = 0x14;
        /// <summary>DetectExStart (host starts its internal bus rescan): req - -> ack.</summary>
        public const byte DetectStart = 0x15;
        /// <summary>DetectExPoll: req - -> reply [progress 0..100].</summary>
        public const byte DetectPoll = 0x16;
        /// <summary>RelaySetConfigurationAddress: req [address] -> ack.</summary>
        public const byte RelaySetConfigAddress = 0x17;
        /// <summary>RelayGetConfigurationAddress: req - -> reply [cfg0][cfg...].</summary>
        public const byte RelayGetConfigAddress = 0x18;
        /// <summary>GetDeviceIntParam: req [param u16] -> reply [value i32].</summary>
        public const byte GetDeviceIntParam = 0x19;
    }
}
