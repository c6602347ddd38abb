using System;
using Xunit;
using static canlibCLSNET.Canlib;

// The driver's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace canlibCLSNET.Tests
{
    // Each test starts with the library initialized and ends by unloading it.
    public abstract class CanlibTest : IDisposable
    {
        protected CanlibTest() => canInitializeLibrary();

        public void Dispose() => canUnloadLibrary();

        protected static Int32 Open(Int32 channel) => canOpenChannel(channel, canOPEN_ACCEPT_VIRTUAL);
    }
}
