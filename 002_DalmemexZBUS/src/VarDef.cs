using System;

namespace Dalmemex.ZBUS
{
    /// <summary>
    /// Holds the bus-wide station addresses, limits and enum codes that master and slave share. The
    /// numeric values are exchanged as raw bytes, so renumbering a member changes what the other
    /// side reads.
    /// </summary>
    public static class VarDef
    {
        /// <summary>
        /// Every member is byte-backed and numbered from 0 in declaration order. Inserting a member
        /// shifts the values of all later ones.
        /// </summary>
        public enum ZBusMasterState : byte
        {
            /// Clear state
            Clear = 0,

            /// Operational state
            Operate
        }

        /// <summary>
        /// Distinguishes the role of a station on the bus. Slave is 0 and Master is 1.
        /// </summary>
        public enum ZBusStationStatus : byte
        {
            /// Slave station
            Slave = 0,
            /// Master station
            Master
        }

        /// The station state.
        public enum ZBusStationState : byte
        {
            /// Offline
            Offline = 0,
            /// Active
            ActiveIdle,
            /// AwaitDataRsp
            AwaitDataResp
        }

        /// <summary>
        /// Two-value state. A byte of 0 means stopped and any other declared value means running.
        /// </summary>
        public enum ZBusTimeoutState : byte
        {
            /// Is stopped.
            Stopped = 0,
            /// Is running.
            Running,
        }

        /// <summary>
        /// Media redundancy.
        /// </summary>
        public enum ZBusMediaRedundancy : byte
        {
            /// not support
            No = 0,
            /// bus A has high prior
            BusAHighPrior = 1,
            /// bus B has high prior
            BusBHighPrior = 2,
        }

        /// <summary>
        /// Transmission Function Code. (with request, master→slave)
        /// Z - BUS 7.3.2.2
        /// </summary>
        public enum ZBusFCTransmissionFunc : byte
        {
            /// Send Data with ACkgnowledge Low Priority
            SDALOW = 3,
            /// Send Data with No Acknowledge Low Priority
            SDNLOW = 4,

            /// Send Data with ACkgnowledge High Priority
            SDAHIGH = 5,
            /// Send Data with No Acknowledge High Priority
            SDNHIGH = 6,

            /// Request Master Station Status
            MSRD = 7,

            /// Request FDL Status
            RequestFDLStatus = 9,

            /// Send & Request Data with Request Low Priority
            SRDLOW = 12,
            /// Send & Request Data with Request High Priority
            SRDHIGH = 13

        };

        /// <summary>
        /// Frame control byte bits of a request: C1 marks a request, FCB/FCV the frame count bit and its valid flag.
        /// </summary>
        [Flags]
        public enum ZBusFC : byte
        {
            FCV = 0x10,
            FCB = 0x20,
            C1 = 0x40,
        }

        /// <summary>
        /// Frame start delimiter.
        /// Z-BUS 7.3.1.2
        /// </summary>
        public enum ZBusDelimiter : byte
        {
            /// with fixed length, no data unit
            SD1 = 0x10,
            /// with fixed length, with data unit
            SD2 = 0x68,
            /// with variable length, with ED field
            SD3 = 0xA2,
            /// with variable length, with ED field
            SD4 = 0xDC,
            /// with fixed length, no data unit
            SC = 0xE5,
            /// End Delimeter
            ED = 0x16,
        }

        /// <summary>
        /// The value of each command is fixed explicitly. Broadcast sits at 63, well apart from the
        /// dense 0-11 range, so new commands can be appended below it without a clash.
        /// </summary>
        public enum ZBusCommand : byte
        {
            /// Default
            Default = 0,
            /// Set Slave Address.
            SetSlaveAddress = 1,
            /// Set Slave Parameters
            SetPrm = 2,
            /// Check Slave Configuration
            CheckCfg = 3,
            /// Request Diagnostic Data
            ReadDiagData = 4,
            /// Global Control with Data Unit
            GlobalControl = 5,
            /// Read Inputs
            ReadInput = 6,
            /// Read Outputs
            ReadOutput = 7,
            /// Request Parameter Data
            GetPrm = 8,
            /// Request Configuration Data
            GetCfg = 9,
            /// Extension Procedure Slot Service
            SlotService = 10,
            /// Extension Procedure Alarm Service
            AlarmService = 11,
            /// Broadcast Data.
            Broadcast = 63,
        }

        /// <summary>
        /// Codes fall in three bands: 0-13 positive acknowledgements, 16-21 negative ones, and
        /// 32-34 response frame control. The gaps between bands are unassigned, so a received byte
        /// may match no member.
        /// </summary>
        public enum ZBusACK : byte
        {
            ///< Positive acknowledgment
            OK = 0,
            ///< Positive acknowledgment.Transmit buffer full
            UE = 1,
            ///< Positive acknowledgment.Receive buffer overflow
            RR = 2,
            ///< Positive acknowledgment.Low priority buffer fitted
            RS = 3,
            ///< Positive acknowledgment.Last data transmission repeated
            DL = 8,
            ///< Positive acknowledgment.No service activated
            NR = 9,
            ///< Positive acknowledgment.Slave in data exchange
            DH = 10,
            ///< Positive acknowledgment with parameter availability
            RDL = 12,
            ///< Positive acknowledgment with parameter availability
            RDH = 13,

            ///<Negative acknowledgment.No – free data
            LS = 16,
            ///< Negative acknowledgment.Service not available
            NA = 17,
            ///< Negative acknowledgment.Slave Response outstanding
            DS = 18,
            ///< Negative acknowledgment.Handshake for masters with PCS protocol not yet completed
            NO = 19,
            ///< Negative acknowledgment.Slave Response outstanding
            LR = 20,
            ///< Negative acknowledgment.Requested frame invalid
            IV = 21,

            ///< Response frame control information.
            LO = 32,
            ///< Response frame control information
            HI = 33,
            ///< Response frame control information
            NO_DATA = 34
        }

        /// <summary>
        /// Global control bit field.
        /// </summary>
        [Flags]
        public enum GlobalControlControlBits : byte
        {
            ///< The set mode
            Clear = 0x02,
            ///< The set mode
            Unfreeze = 0x04,
            ///< The set mode
            Freeze = 0x08,
            ///< The set mode
            Unsync = 0x10,
            ///< The set mode
            Sync = 0x20,
        }

        /// <summary>
        /// Address 0 is reserved for the engineering tool and lies outside the valid station range
        /// 1-125.
        /// </summary>
        public const Byte kZBusEngineeringToolAddress = 0;
        /// <summary>
        /// Lower bound, inclusive, of the address range usable by ordinary stations.
        /// </summary>
        public const Byte kZBusMinValidAddress = 1;
        /// <summary>
        /// Upper bound, inclusive. Together with 126 and 127 the whole address space fits in 7 bits
        /// (0-127).
        /// </summary>
        public const Byte kZBusMaxValidAddress = 125;
        /// <summary>
        /// Address a station holds before one in 1-125 is assigned, for example by SetSlaveAddress.
        /// </summary>
        public const Byte kZBusDefaultAddress = 126;
        /// <summary>
        /// Highest 7-bit address, used to reach every station at once.
        /// </summary>
        public const Byte kZBusBroadcastAddress = 127;

        /// <summary>
        /// Upper limit in bytes for a frame's data unit. Sizes are kept in a Byte, so this value
        /// must stay at or below 255.
        /// </summary>
        public const Byte kZBMaxSizeOfDU = 247;

    }
}
