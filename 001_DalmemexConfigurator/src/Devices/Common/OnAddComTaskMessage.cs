/*
 * Plain message pairing a task name with a communication task type.
 */
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.Common
{
  public class OnAddComTaskMessage
  {
    public string Name { get; set; }

    public ComTaskType Type { get; set; }
  }
}
