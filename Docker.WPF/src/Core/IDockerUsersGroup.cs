using System;
using System.Security.Principal;
using Docker.Core.di;

namespace Docker.Core
{
    [ImplementedBy(typeof(DockerUsersGroup))]
    public interface IDockerUsersGroup
    {
        SecurityIdentifier Sid { get; }
    }

    /// <summary>
    /// The local group whose members may use the GUI API pipe. Sid is null when the group cannot
    /// be resolved, and the pipes are then left to the current user.
    /// </summary>
    public class DockerUsersGroup : IDockerUsersGroup
    {
        private const string GroupName = "docker-users";
        private readonly ILogger _log = new Logger(typeof(DockerUsersGroup));
        private readonly Lazy<SecurityIdentifier> _sid;

        public DockerUsersGroup()
        {
            _sid = new Lazy<SecurityIdentifier>(Resolve);
        }

        public SecurityIdentifier Sid => _sid.Value;

        private SecurityIdentifier Resolve()
        {
            try
            {
                return (SecurityIdentifier)new NTAccount(GroupName).Translate(typeof(SecurityIdentifier));
            }
            catch (IdentityNotMappedException e)
            {
                _log.Warning($"Group {GroupName} not found, the pipes are left to the current user: {e.Message}");
                return null;
            }
        }
    }
}
