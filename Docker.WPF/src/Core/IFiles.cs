/*
 * An empty interface and class; the container resolves IFiles to Files.
 */
using Docker.Core.di;

namespace Docker.Core
{
    [ImplementedBy(typeof(Files))]
    public interface IFiles
    {
    }

    public class Files : IFiles
    {
    }
}
