/*
 * Event data type that adds no members to EventArgs.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using System;

    public class UndoEventArgs : EventArgs
    {
    }
}
