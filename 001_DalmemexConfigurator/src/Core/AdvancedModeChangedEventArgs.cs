/*
 * Event data carrying the new advanced-mode flag, set once in the constructor.
 */
using System;

namespace Dalmemex.Configurator.Core
{
    public class AdvancedModeChangedEventArgs : EventArgs
    {
        public bool Mode { get; private set; }

        public AdvancedModeChangedEventArgs(bool mode)
        {
            Mode = mode;
        }
    }
}
