namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Interface IUndoableAction.
    /// An Undoable action is an action that can be undone and redone.
    /// Undo and redo operations are performed using virtual functions.
    /// </summary>
    [ReleasedInterface]
    public interface IUndoableAction
    {
        /// <summary>
        /// Gets a string with description of the action.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Performs the undo/redo operation.
        /// </summary>
        /// <returns>Return value from the undo/redo operation.</returns>
        object Undo();

        /// <summary>
        /// The redo method.
        /// </summary>
        /// <returns>Return value from the undo/redo operation.</returns>
        object Redo();

        /// <summary>
        /// Appends the given action to this action.
        /// </summary>
        /// <param name="action">Action to be merged with this action.</param>
        /// <returns><see langword="true" /> if successful, <see langword="false" /> otherwise.</returns>
        bool Merge(IUndoableAction action);
    }
}
