using System;

namespace Docker.Core.VersionPacks
{
    public static class VersionPackUtils
    {
        public static string DefaultVersion => throw new NotImplementedException();

        public static bool IsDefaultVersion(string version) => throw new NotImplementedException();

        public static VersionPackManifest ParseManifest(string path) => throw new NotImplementedException();
    }
}
