/*
 * Handler signature for events that report removal of an explorer item.
 */
namespace Dalmemex.Configurator.Core
{
    public delegate void ExplorerItemRemovedEventHandler(object sender, ExplorerItemRemovedEventArgs e);
}
