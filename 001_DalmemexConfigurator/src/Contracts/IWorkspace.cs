namespace Dalmemex.Configurator.Contracts
{
    using NLog;
    using Dalmemex.Configurator.Common;
    using Dalmemex.Configurator.Core;

    public interface IWorkspace
    {
        event ConfiguratorModeChangedEventHandler ConfiguratorModeChangedEvent;

        event AdvancedModeChangedEventHandler AdvancedModeChangedEvent;

        event ExplorerItemRemovedEventHandler ExplorerItemRemovedEvent;

        /// <summary>
        /// Mode and AdvancedMode cannot be set through this interface; consumers learn of changes
        /// from the matching events.
        /// </summary>
        bool AdvancedMode { get; }

        ConfiguratorMode Mode { get; }

        /// <summary>
        /// Settable, so any holder of the workspace can change the selection.
        /// </summary>
        IExplorerItem ExplorerSelectedItem { get; set; }

        /// <summary>
        /// Writes to output.
        /// </summary>
        /// <param name="text">The text.</param>
        void WriteToOutput(string text);

        IConnection Connection { get; }

        /// <summary>
        /// The device of the online session, or of the open project.
        /// </summary>
        Devices.Common.IDevice Device { get; }

        Logger Logger { get; }

        /// <summary>
        /// Removes the explorer item.
        /// </summary>
        /// <param name="item">The item.</param>
        void RemoveExplorerItem(IExplorerItem item);
    }
}
