namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Interface IUndoManager.
    /// </summary>
    [ReleasedInterface]
    public interface IUndoManager
    {
        /// <summary>
        /// Recording is get-only, so callers cannot switch it. BeginCompoundAction and
        /// EndCompoundAction must be called in pairs, and InCompoundAction shows whether one is
        /// still open. Undo and Redo return whatever the performed action returns, as object.
        /// IUndoableAction.Merge lets a new action be folded into an earlier one instead of adding
        /// a new entry.
        /// </summary>
        bool Recording { get; }

        /// <summary>
        /// Dirty is measured against the save point, so call SetSavePoint after saving to keep it
        /// meaningful.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets a bool value indicating whether a call to undo is possible.
        /// </summary>
        bool CanUndo { get; }

        /// <summary>
        /// Gets a bool value indicating whether a call to redo is possible.
        /// </summary>
        bool CanRedo { get; }

        /// <summary>
        /// Gets a string with a description of the next undo action or null if there is none.
        /// </summary>
        string NextUndoAction { get; }

        /// <summary>
        /// Gets a string with a description of the next redo action or null if there is none.
        /// </summary>
        string NextRedoAction { get; }

        /// <summary>
        /// Gets an array with descriptions of all undoable actions.
        /// </summary>
        string[] UndoActions { get; }

        /// <summary>
        /// Gets an array with descriptions of all redoable actions.
        /// </summary>
        string[] RedoActions { get; }

        /// <summary>
        /// Performs the next undo operation.
        /// </summary>
        /// <returns>Value returned from the undo operation.</returns>
        object Undo();

        /// <summary>
        /// Performs the next redo operation.
        /// </summary>
        /// <returns>Value returned from the redo operation.</returns>
        object Redo();

        /// <summary>
        /// Begins a compound action.
        /// </summary>
        /// <param name="stDescription">Description of the undo/redo action.</param>
        void BeginCompoundAction(string stDescription);

        /// <summary>
        /// Ends a compound action.
        /// </summary>
        void EndCompoundAction();

        /// <summary>
        /// Gets a bool value indicating whether there is an open compound action.
        /// </summary>
        bool InCompoundAction { get; }

        /// <summary>
        /// Gets a bool value indicating whether an undo operation is in progress.
        /// </summary>
        bool InUndo { get; }

        /// <summary>
        /// Gets a bool value indicating whether a redo operation is in progress.
        /// </summary>
        bool InRedo { get; }

        /// <summary>
        /// Adds an action to be undone.
        /// </summary>
        /// <param name="action">IUndoableAction to be undone.</param>
        void AddAction(IUndoableAction action);

        /// <summary>
        /// Sets the "no change" level to the current level of the document.
        /// </summary>
        void SetSavePoint();

        /// <summary>
        /// Gets a bool value indicating whether the document has been modified since last save.
        /// </summary>
        bool Dirty { get; }

        /// <summary>
        /// Event raised when an action is performed.
        /// </summary>
        event UndoEventHandler ActionPerformed;

        /// <summary>
        /// Event raised when undo is performed.
        /// </summary>
        event UndoEventHandler ActionUndone;

        /// <summary>
        /// Event raised when redo is performed.
        /// </summary>
        event UndoEventHandler ActionRedone;
    }
}
