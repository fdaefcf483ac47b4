using System;

namespace Dalmemex.Common
{
    /// <summary>
    /// Task codes of a communication port, stored as one byte in the CPU2 and GW2 configs.
    /// 0 is "no task". Names that the code uses for the same task share one value.
    /// </summary>
    public enum ComTaskType : byte
    {
        None = 0,
        Off = None,
        UartCommand = 1,
        MdbServer = 2,
        MDBSERVER = MdbServer,
        MDIServer = MdbServer,
        UserDef = 3,
        UserDefined = UserDef,
        Trassa = 4,
        TRASSA = Trassa,
        MasterIO = 5,
        MdbClient = MasterIO,
        MDBMSERVER = MasterIO,
        AsyncIO = 6,
        kComTaskTypeAsyncIO = AsyncIO,
        AsyncTrassa = 7,
        CPMaster = 8,
        kComTaskTypeCPMaster = CPMaster,
        CROSS = 9,
        REMOTEIO = 10,
        ZBusMaster = 11,
        AccessDispatcher = 12,
        renRTU = 13
    }

    public static class ComTaskTypeHelper
    {
        /// <summary>
        /// Default name of a task that can be added to a port.
        /// </summary>
        /// <exception cref="ArgumentException">The type is not one a port task can be made of.</exception>
        public static string ToString(ComTaskType type)
        {
            switch (type)
            {
                case ComTaskType.MdbServer: return "MdbServer";
                case ComTaskType.UserDef: return "UserDef";
                case ComTaskType.Trassa: return "Trassa";
                case ComTaskType.MasterIO: return "MdbMServer";
                case ComTaskType.AsyncIO: return "AsyncIO";
                case ComTaskType.AsyncTrassa: return "AsyncTrassa";
                case ComTaskType.CPMaster: return "CP Master";
                case ComTaskType.CROSS: return "CROSS";
                case ComTaskType.REMOTEIO: return "Remote IO";
                case ComTaskType.ZBusMaster: return "ZBus Master";
                default: throw new ArgumentException("Неподдерживаемый тип задачи: " + type, "type");
            }
        }
    }
}
