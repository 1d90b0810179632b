/*
 * Persists OAuth credentials by forwarding every call to a CredentialStore created under one fixed
 * name. CredentialManager uses it to keep the hub token it gets at login and to remove that token
 * at logout.
 */
using Docker.Win32Helpers;

namespace Docker.WPF.Credentials
{
    public class OauthStore : IOauthStore
    {
        private readonly CredentialStore _credentialStore;

        public OauthStore()
        {
            _credentialStore = new CredentialStore("Docker Inc. OAuth");
        }

        public void Delete()
        {
            _credentialStore.Delete();
        }

        public bool TryLoad(out StoredCredentials creds)
        {
            return _credentialStore.TryLoad(out creds);
        }

        public void Store(StoredCredentials creds)
        {
            _credentialStore.Store(creds);
        }
    }
}
