
/*
 * Register group that only passes its register type to the base class.
 */
namespace Dalmemex.Configurator.Devices.Common
{
  internal class RegisterReadGroupViewModel : RegisterGroupBaseViewModel
  {
    public RegisterReadGroupViewModel(RegisterGroupType type) : base(type)
    {
    }
  }
}
