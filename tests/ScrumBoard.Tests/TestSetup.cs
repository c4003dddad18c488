using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Configuration is a process-wide singleton, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScrumBoard.Tests
{
    static class TestSetup
    {
        /// <summary>
        /// Points the configuration file (ApplicationData) at a fresh folder before first use.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ScrumBoardTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }
    }
}
