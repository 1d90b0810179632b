using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Docker.Tests
{
    /// <summary>
    /// Points the user's folders at a temporary folder before any test runs, so that settings.json,
    /// the client's config.json and the logs never touch the real ones.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Path.Combine(Path.GetTempPath(), "docker-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "appdata"));
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", Path.Combine(Root, "dockerconfig"));
            Environment.SetEnvironmentVariable("ADVAPI32_CREDENTIALS_DIR", Path.Combine(Root, "credentials"));
            // Analytics and diagnostics uploads go to a closed port on this machine.
            Environment.SetEnvironmentVariable("DOCKER_ANALYTICS_URL", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("DOCKER_DIAGNOSTICS_URL", "http://127.0.0.1:9");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Root, true);
        }
    }
}
