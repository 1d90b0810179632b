/*
 * Asks the backend to mount or unmount host drives and records the outcome in the shared-drives
 * list. A mount sends the drive together with the stored credential, if there is one. Only a
 * "mounted" answer marks the drive shared. Backend errors raised as DockerException, and unknown
 * answers, come back as a failure result and a log entry instead of an exception. UpdateMounts
 * remounts each drive currently marked shared.
 */
using System.Linq;
using System.Text;
using Docker.Core;
using Docker.Core.backend;
using Docker.Win32Helpers;

namespace Docker.WPF.win32
{
    /// <summary>
    /// Shares host drives with the VM through the backend, which mounts them with the file-sharing
    /// credential kept in the Credential Manager when there is one. The backend answers "mounted",
    /// or "firewall" when the firewall blocks the share.
    /// </summary>
    public class ShareHelper : IShareHelper
    {
        /// <summary>
        /// The Credential Manager target name; every CredentialStore created with this name reads
        /// and writes the same entry.
        /// </summary>
        internal const string CredentialTarget = "Docker file sharing";

        private readonly IBackendClient _backendClient;
        private readonly ISharedDrives _sharedDrives;
        private readonly CredentialStore _credentialStore = new CredentialStore(CredentialTarget);
        private readonly ILogger _log = new Logger(typeof(ShareHelper));

        public ShareHelper(IBackendClient backendClient, ISharedDrives sharedDrives)
        {
            _backendClient = backendClient;
            _sharedDrives = sharedDrives;
        }

        public void UpdateMounts()
        {
            // Only entries whose value is true are remounted. Each result is ignored, so a drive
            // whose remount fails stays marked shared.
            foreach (var drive in _sharedDrives.List().Where(d => d.Value))
            {
                Mount(drive.Key);
            }
        }

        public void ResetCredential()
        {
            _credentialStore.Delete();
        }

        public MountResult Mount(string drive)
        {
            string user = null;
            string password = null;
            // Without a stored credential, user and password are sent as null.
            if (_credentialStore.TryLoad(out var credentials))
            {
                user = credentials.Login;
                // The stored blob bytes are read back as UTF-8 text.
                password = Encoding.UTF8.GetString(credentials.EncryptedPassword);
            }

            string answer;
            try
            {
                answer = _backendClient.Request<string>("Mount", new { drive, user, password });
            }
            catch (DockerException e)
            {
                _log.Error($"Unable to share drive {drive}: {e.Message}");
                return MountResult.Failure;
            }

            // Any answer other than the two known strings, null included, falls to failure.
            switch (answer)
            {
                case "mounted":
                    _sharedDrives.SetShared(drive, true);
                    return MountResult.Success;
                case "firewall":
                    _log.Warning($"The firewall blocks sharing drive {drive}");
                    return MountResult.MissingFirewall;
                default:
                    _log.Error($"Unable to share drive {drive}: the backend answered {answer}");
                    return MountResult.Failure;
            }
        }

        public void Unmount(string drive)
        {
            // There is no catch here: a backend error propagates before the drive is unmarked, so
            // it stays marked shared.
            _backendClient.Request("Unmount", new { drive });
            _sharedDrives.SetShared(drive, false);
        }
    }
}
