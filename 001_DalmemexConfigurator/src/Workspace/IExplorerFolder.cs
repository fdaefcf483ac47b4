using Dalmemex.Configurator.Contracts;
using System.Collections.ObjectModel;

namespace Dalmemex.Configurator.Workspace
{
    /// <summary>
    /// Интерфейс, описывающий папку в эксплорере конфигуратора
    /// </summary>
    public interface IExplorerFolder : IExplorerItem
    {
        /// <summary>
        /// При значении true папка раскрыта (ее потомки показываются в дереве проводника конфигуратора), иначе папка свернута
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Дочерние элементы папки
        /// </summary>
        ObservableCollection<IExplorerItem> ChildItems { get; }
    }
}
