/*
 * Serial port view model: the type is always Serial and the task list starts empty. The
 * three-argument constructor copies the given baud codes into its own list; the two-argument one
 * leaves SupportedBaudrateCodeCollection null.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  internal class SerialPortViewModel : ComPortBaseViewModel
  {
    public readonly List<BaudrateCodes> SupportedBaudrateCodeCollection;
    public override ComPortType Type
    {
      get
      {
        return ComPortType.Serial;
      }
    }

    public override List<ComTaskType> AvailableComTaskList { get; } = new List<ComTaskType>();

    public SerialPortViewModel(int id, string name)
      : base(id, name)
    {
    }

    public SerialPortViewModel(int id, string name, List<BaudrateCodes> supportedBaudrateCodes) : this(id, name)
    {
      // Copied so that later changes to the caller's list do not show here; a null list makes the
      // List constructor throw ArgumentNullException.
      SupportedBaudrateCodeCollection = new List<BaudrateCodes>(supportedBaudrateCodes);
    }
  }
}
