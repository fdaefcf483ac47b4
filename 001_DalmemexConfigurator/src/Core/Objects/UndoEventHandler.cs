/*
 * Handler signature for the undo manager's action-performed, undone and redone events.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedDelegate]
    public delegate void UndoEventHandler(object sender, UndoEventArgs e);
}
