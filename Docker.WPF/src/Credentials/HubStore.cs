/*
 * Stores, loads and deletes credentials for one fixed registry address by passing each call to a
 * credential store that the constructor creates for that address.
 */
using Docker.Win32Helpers;

namespace Docker.WPF.Credentials
{
    public class HubStore : IHubStore
    {
        readonly CredentialStore _credentialStore;

        /// <summary>
        /// The same fixed value keys the credential store.
        /// </summary>
        public string Address => "https://index.docker.io/v1/";

        public HubStore()
        {
            _credentialStore = new CredentialStore(Address);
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
