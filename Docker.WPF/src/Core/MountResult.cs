/*
 * The outcome of a mount, keeping the firewall case apart from other failures.
 */
namespace Docker.Core
{
    public enum MountResult
    {
        Success,
        MissingFirewall,
        Failure
    }
}
