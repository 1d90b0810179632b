/*
 * Loads the installed version packs; the container supplies VersionPackConfigLoader.
 */
using Docker.Core.di;

namespace Docker.Core.VersionPacks
{
    [ImplementedBy(typeof(VersionPackConfigLoader))]
    public interface IVersionPackConfigLoader
    {
        VersionPackConfig Load();
    }
}
