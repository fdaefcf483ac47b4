/*
 * ParameterChangedEventArgs passes this value on as an int: Add is 0, Remove is 1.
 */
using System;

namespace Dalmemex.Configurator.Devices.Common
{
    public enum ChangedAction
    {
        Add    = 0,
        Remove = 1
    }
}
