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

        /// <summary>
        /// Where diagnostics zips are posted; the DOCKER_DIAGNOSTICS_URL environment setting points
        /// it elsewhere.
        /// </summary>
        public static string DiagnosticsUpload => Environment.GetEnvironmentVariable("DOCKER_DIAGNOSTICS_URL") ?? "https://diagnostics.vendor.example/upload";

        /// <summary>
        /// The analytics service (track and identify calls); the DOCKER_ANALYTICS_URL environment
        /// setting points it elsewhere.
        /// </summary>
        public static string Analytics => Environment.GetEnvironmentVariable("DOCKER_ANALYTICS_URL") ?? "https://api.segment.io/v1";

        public static string GettingStartedGuide(IVersion version) => $"{Documentation}/get-started/?version={Uri.EscapeDataString(version.Informational)}";

        public static string Troubleshoot(IVersion version) => $"{Documentation}/troubleshoot/?version={Uri.EscapeDataString(version.Informational)}";
    }
}
