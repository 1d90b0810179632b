/*
 * Program version data; the container supplies AssemblyVersion, which reads it from assembly
 * attributes.
 */
using Docker.Core.di;

namespace Docker.Core
{
    [ImplementedBy(typeof(AssemblyVersion))]
    public interface IVersion
    {
        string Informational { get; }
        int BuildNumber { get; }
    }
}
