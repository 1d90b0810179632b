using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.di;

namespace Docker.WPF.DockerHub
{
    [ImplementedBy(typeof(CredentialManager))]
    public interface ICredentialManager
    {
        Credential LoadHubCredentials();
        /// <summary>
        /// Load the credentials on the hub
        /// </summary>
        /// <param name="respectLoggedOutPolicy">If true, return null if the user is explicitly logged out </param>
        /// <returns></returns>
        Credential LoadHubCredentials(bool respectLoggedOutPolicy);
        Credential LoadOauthCredentials();
        /// <summary>
        /// Returns the token credential on success, or null if the login is rejected.
        /// </summary>
        Task<Credential> ValidateBasicCredentialsAsync(Credential cred);
        void Delete();
    }
}
