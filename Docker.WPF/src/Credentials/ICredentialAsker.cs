/*
 * Asks for a credential and returns a bool, resets, and returns the stored credential.
 */
using Docker.Core;
using Docker.Core.di;

namespace Docker.WPF.Credentials
{
    [ImplementedBy(typeof(CredentialAsker))]
    public interface ICredentialAsker
    {
        bool AskCredential();
        void Reset();
        Credential GetStoredCredential();
    }
}
