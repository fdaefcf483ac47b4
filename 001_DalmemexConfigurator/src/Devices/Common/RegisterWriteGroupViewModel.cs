
/*
 * Register group that only passes its register type to the base class.
 */
namespace Dalmemex.Configurator.Devices.Common
{
  internal class RegisterWriteGroupViewModel : RegisterGroupBaseViewModel
  {
    public RegisterWriteGroupViewModel(RegisterGroupType type) : base(type)
    {
    }
  }
}
