/*
 * Contract for an explorer tree item: its name, selection state, context-menu commands, the view
 * model it carries, and the view strings for its main and context panels.
 */
namespace Dalmemex.Configurator.Contracts
{
    using System.Collections.Generic;
    using Dalmemex.Configurator.Common;

    /// <summary>
    /// Generic definition of an Explorer tree item.
    /// </summary>
    public interface IExplorerItem
    {
        string Name { get; }
        bool IsSelected { get; set; }
        List<ContextMenuViewModel> ConMenuCmdList { get; }
        CfgViewModelBase ViewModel { get; }
        string View { get; }
        string ContextPanelView { get; }
    }
}
