/*
 * Declares two credential stores with the same load, store and delete shape: one for hub
 * credentials, which also exposes the hub address, and one for OAuth tokens. ImplementedBy names
 * the concrete class each interface resolves to.
 */
using Docker.Core.di;
using Docker.Win32Helpers;

namespace Docker.WPF.Credentials
{
    [ImplementedBy(typeof(HubStore))]
    public interface IHubStore
    {
        void Delete();
        void Store(Win32Helpers.StoredCredentials creds);
        bool TryLoad(out Win32Helpers.StoredCredentials creds);
        string Address { get; }
    }

    [ImplementedBy(typeof(OauthStore))]
    public interface IOauthStore
    {
        void Delete();
        void Store(StoredCredentials creds);
        bool TryLoad(out StoredCredentials creds);
    }
}
