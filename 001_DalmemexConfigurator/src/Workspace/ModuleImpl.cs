/*
 * Registers the workspace and the connection as container singletons, so every consumer shares one
 * workspace and one connection.
 */
using Caliburn.Micro;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;
using Dalmemex.Configurator.Workspace.ViewModels;

namespace Dalmemex.Configurator.Workspace
{
    class ModuleImpl : IModule
    {
        public ModuleImpl(SimpleContainer container)
        {
            container.Singleton<IWorkspace, WorkspaceViewModel>();
            container.Singleton<IConnection, Workspace.Connection>();
        }

        /// <summary>
        /// Nothing to do after the registrations made in the constructor.
        /// </summary>
        public void Initialize()
        {

        }
    }
}
