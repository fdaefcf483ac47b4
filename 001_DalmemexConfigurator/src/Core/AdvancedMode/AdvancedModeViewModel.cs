using Caliburn.Micro;

namespace Dalmemex.Configurator.Core.AdvancedMode
{
    /// <summary>
    /// Asks the user to confirm the switch to advanced mode; the dialog result is the new mode.
    /// </summary>
    internal class AdvancedModeViewModel : Screen
    {
        public void Ok()
        {
            TryCloseAsync(true);
        }

        public void Cancel()
        {
            TryCloseAsync(false);
        }
    }
}
