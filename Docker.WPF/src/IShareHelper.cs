/*
 * Mounts a drive and returns a MountResult, unmounts a drive, refreshes all mounts and resets the
 * credential.
 */
using Docker.Core;
using Docker.WPF.win32;
using Docker.Core.di;

namespace Docker.WPF
{
    [ImplementedBy(typeof(ShareHelper))]
    public interface IShareHelper
    {
        void UpdateMounts();
        void ResetCredential();
        MountResult Mount(string drive);
        void Unmount(string drive);
    }
}
