/*
 * Loads, saves and resets the CLI config as CliSettings; ImplementedBy names CliSettings as the
 * implementing type.
 */
using Docker.Core;
using Docker.Core.di;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.WPF.ClientConfig
{
    [ImplementedBy(typeof(CliSettings))]
    public interface IDockerCLISettings
    {
        CliSettings LoadConfig();
        void SaveConfig(CliSettings config);
        CliSettings ResetConfig();
    }
}
