using System.Collections.Generic;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  /// <summary>
  /// Serial port of the controller's CPU (COM3-COM6); it offers the tasks CPU2 runs on CPU ports.
  /// </summary>
  internal sealed class CPUComPortViewModel : SerialPortViewModel
  {
    public CPUComPortViewModel(int id, string name)
      : base(id, name, ComPortBaudrates.Bps)
    {
      AvailableComTaskList.AddRange(new[] { ComTaskType.MdbServer, ComTaskType.UserDef, ComTaskType.Trassa, ComTaskType.MasterIO, ComTaskType.AsyncIO, ComTaskType.AsyncTrassa });
    }
  }

  /// <summary>
  /// Serial port of the communication CPU (PORT1-PORT4); it offers the tasks CPU2 runs on CCPU ports.
  /// </summary>
  internal sealed class CCPUComPortViewModel : SerialPortViewModel
  {
    public CCPUComPortViewModel(int id, string name)
      : base(id, name, ComPortBaudrates.Bps)
    {
      AvailableComTaskList.AddRange(new[] { ComTaskType.Trassa, ComTaskType.CPMaster });
    }
  }

  internal static class ComPortBaudrates
  {
    /// <summary>
    /// The serial rates the configurator knows (the same list as the connection dialog's).
    /// </summary>
    public static readonly List<BaudrateCodes> Bps = new List<BaudrateCodes>
    {
      BaudrateCodes.Bps2400, BaudrateCodes.Bps2880, BaudrateCodes.Bps4800, BaudrateCodes.Bps7200,
      BaudrateCodes.Bps9600, BaudrateCodes.Bps14400, BaudrateCodes.Bps19200, BaudrateCodes.Bps28800,
      BaudrateCodes.Bps38400, BaudrateCodes.Bps57600, BaudrateCodes.Bps76800, BaudrateCodes.Bps115200,
      BaudrateCodes.Bps230400, BaudrateCodes.Bps460800, BaudrateCodes.Bps1Mbps
    };
  }
}
