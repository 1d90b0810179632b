using System;

namespace Docker.Core
{
    public static class Urls
    {
        private const string Documentation = "https://docs.docker.com";

        /// <summary>
        /// The hub sign-in and listing service; the DOCKER_HUB_URL environment setting points it
        /// elsewhere.
        /// </summary>
        public static string Hub => Environment.GetEnvironmentVariable("DOCKER_HUB_URL") ?? "https://hub.docker.com";

        public static string GettingStartedGuide(IVersion version) => $"{Documentation}/get-started/?version={Uri.EscapeDataString(version.Informational)}";

        public static string Troubleshoot(IVersion version) => $"{Documentation}/troubleshoot/?version={Uri.EscapeDataString(version.Informational)}";
    }
}
