/*
 * Menu entry with a header, a command and an optional parameter for that command; all three are
 * set once in a constructor and have private setters.
 */
namespace Dalmemex.Configurator.Contracts
{
    using Dalmemex.Common.Wpf;

    /// <summary>
    /// One entry of an explorer item's context menu.
    /// </summary>
    public class ContextMenuViewModel
    {
        public string Header { get; private set; }

        public RelayCommand Command { get; private set; }

        public object CommandParameter { get; private set; }

        /// <summary>
        /// Chains to the three-argument constructor with a null parameter.
        /// </summary>
        public ContextMenuViewModel(string header, RelayCommand command)
            : this(header, command, null)
        {
        }

        public ContextMenuViewModel(string header, RelayCommand command, object commandParameter)
        {
            Header = header;
            Command = command;
            CommandParameter = commandParameter;
        }
    }
}
