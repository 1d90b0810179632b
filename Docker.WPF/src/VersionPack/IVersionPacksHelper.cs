/*
 * Declares version pack handling: initializing, reading a manifest from an archive, installing
 * from an archive path, enabling a pack by version string, and reporting the config, the enabled
 * pack and its manifest.
 */
using System.Threading.Tasks;
using Docker.Core.di;
using Docker.Core.VersionPacks;

namespace Docker.WPF.VersionPack
{
    [ImplementedBy(typeof(VersionPacksHelper))]
    public interface IVersionPacksHelper
    {
        void Initialize();

        void OpenInstallationWindows(string archivePath);

        VersionPackManifest ExtractManifest(string archivePath);

        void InstallVersionPack(string archivePath);

        Task EnableVersionPack(string version);

        VersionPackConfig GetConfig();

        string GetEnabledVersionPack();

        VersionPackManifest GetEnabledVersionPackManifest();
    }
}
