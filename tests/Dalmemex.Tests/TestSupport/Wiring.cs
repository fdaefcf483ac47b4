using System;
using Caliburn.Micro;
using Dalmemex.Configurator.Core;
using Xunit;

// The program's IConnection, its static factories and TftpClient.Port are process-wide: run tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalmemex.Tests
{
    /// <summary>
    /// The program's own wiring, run once per test run: the modules register into static factories,
    /// so building the container twice would register them twice.
    /// </summary>
    public static class Wiring
    {
        private static readonly Lazy<SimpleContainer> container = new Lazy<SimpleContainer>(ShellBootstrapper.BuildContainer);

        public static SimpleContainer Container => container.Value;
    }

}
