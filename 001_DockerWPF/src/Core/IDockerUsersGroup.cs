using System.Security.Principal;
using Docker.Core.di;

namespace Docker.Core
{
    [ImplementedBy(typeof(DockerUsersGroup))]
    public interface IDockerUsersGroup
    {
        SecurityIdentifier Sid { get; }
    }

    public class DockerUsersGroup : IDockerUsersGroup
    {
        public SecurityIdentifier Sid => null;
    }
}
