using System;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  /// <summary>
  /// Carries a configuration byte array being sent to a channel. Result is filled in by the handler
  /// of the send and may hold any type.
  /// </summary>
  public class PutChannelConfigEventArgs : EventArgs
  {
    public byte[] Config
    {
      get;
    }
    /// <summary>
    /// Информация о результате выполнения отправки конфигурации. Может быть любого типа
    /// </summary>
    public object Result { get; set; }

    public PutChannelConfigEventArgs(byte[] config, object result = null)
    {
      this.Config = config;
      this.Result = result;
    }
  }
}
