/*
 * Declares access to daemon options, where every read, save and delete is keyed by a
 * ContainerEngineMode.
 */
using Docker.Backend;
using Docker.Core;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(DaemonOptionsLoader))]
    public interface IDaemonOptionsLoader
    {
        DaemonOptions Get(ContainerEngineMode mode);

        string GetAsJson(ContainerEngineMode mode);

        void Save(ContainerEngineMode mode, DaemonOptions options);

        void Delete(ContainerEngineMode mode);
    }
}
