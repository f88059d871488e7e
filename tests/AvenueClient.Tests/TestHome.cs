using System;
using System.IO;

namespace Belrezo.AvenueClient.Tests
{
    /// <summary>
    /// Points HOME (and so the per-user data folders the program writes to) at a temporary
    /// folder before any test touches the program's code.
    /// </summary>
    public static class TestHome
    {
        public static readonly string Path;

        static TestHome()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "avenue-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
        }

        public static void Ensure()
        {
        }
    }
}
