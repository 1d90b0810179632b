/*
 * Builds a Bearer Authorization header from a credential, so the credential's Password must
 * already hold a token, not a plain password.
 */
using System.Net.Http.Headers;
using Docker.Core;

namespace Docker.WPF.DockerHub
{
    internal static class CredentialExtensions
    {
        public static AuthenticationHeaderValue AsAuthenticationHeader(this Credential cred)
        {
            return new AuthenticationHeaderValue("Bearer", cred.Password);
        }
    }
}
