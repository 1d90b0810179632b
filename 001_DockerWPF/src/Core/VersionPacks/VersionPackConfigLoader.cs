using System;

namespace Docker.Core.VersionPacks
{
    public class VersionPackConfigLoader : IVersionPackConfigLoader
    {
        public VersionPackConfig Load() => throw new NotImplementedException();
    }
}
