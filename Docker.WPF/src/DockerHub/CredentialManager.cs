/*
 * Exchanges a Docker Hub username and password for a token, keeps the token in the OAuth store and
 * announces login state through the Auth mediator. Registering with the DockerLoginCredential
 * mediator ties it to CLI logins: events for the hub store address trigger validation, and logout
 * events trigger Delete. The _storedCredentials cache is shared by Store and Delete, and both stop
 * early when UpdateCredentials reports no change. Hub credentials come from the hub store and
 * OAuth credentials from the OAuth store, with password bytes decoded as UTF-8.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Docker.Core;
using Docker.WPF.ClientConfig;
using Docker.WPF.Credentials;
using Docker.WPF.Tracking;
using Newtonsoft.Json;

namespace Docker.WPF.DockerHub
{
    public class CredentialManager : ICredentialManager
    {
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";

        private readonly SettingsLoader _settingsLoader;
        private readonly Mediator<DockerLoginCredential> _dockerLoginCredentialMediator;
        private readonly Mediator<Auth> _authMediator;
        private readonly IOauthStore _oauthStore;
        private readonly IHubStore _hubStore;
        private readonly IAnalytics _analytics;
        private readonly IHttpClientHelper _httpClientHelper;

        /// <summary>
        /// Starts as the logged-out value; only UpdateCredentials replaces it.
        /// </summary>
        private Win32Helpers.StoredCredentials _storedCredentials = LoggedOutCredentials;

        public CredentialManager(SettingsLoader settingsLoader,
            Mediator<DockerLoginCredential> dockerLoginCredentialMediator, Mediator<Auth> cloudFederationCredentialMediator,
            IOauthStore hubOauthStore, IHubStore hubStore, IAnalytics analytics, IHttpClientHelper httpClientHelper)
        {
            _settingsLoader = settingsLoader;

            _dockerLoginCredentialMediator = dockerLoginCredentialMediator;
            _dockerLoginCredentialMediator.Register(cred => OnDockerLoginCredentialChanges(cred));

            _authMediator = cloudFederationCredentialMediator;

            _oauthStore = hubOauthStore;
            _hubStore = hubStore;
            _analytics = analytics;
            _httpClientHelper = httpClientHelper;
        }

        private async void OnDockerLoginCredentialChanges(DockerLoginCredential cred)
        {
            // Credentials for any other registry are ignored, so only logins to the hub address
            // change the stored token.
            if (cred.Server != _hubStore.Address)
                return;

            if (cred.IsLoggedOut)
                Delete();
            else
                await ValidateBasicCredentialsAsync(cred);
        }

        public Credential LoadHubCredentials()
        {
            return LoadHubCredentials(respectLoggedOutPolicy: true);
        }

        public Credential LoadHubCredentials(bool respectLoggedOutPolicy)
        {
            // When the policy is respected, a true SwarmFederationExplicitlyLoggedOut setting
            // hides stored credentials even if the hub store has them; LoginDialog passes false to
            // prefill the username anyway.
            if (respectLoggedOutPolicy)
            {
                var settings = _settingsLoader.Get();
                if (settings.SwarmFederationExplicitlyLoggedOut)
                    return null;
            }

            Win32Helpers.StoredCredentials creds;
            if (_hubStore.TryLoad(out creds))
            {
                // The stored bytes are decoded as UTF-8, mirroring how Store encodes the token.
                return new Credential(creds.Login, Encoding.UTF8.GetString(creds.EncryptedPassword));
            }

            return null;
        }

        public Credential LoadOauthCredentials()
        {
            Win32Helpers.StoredCredentials creds;
            if (_oauthStore.TryLoad(out creds))
            {
                return new Credential(creds.Login, Encoding.UTF8.GetString(creds.EncryptedPassword));
            }

            return null;
        }

        /// <summary>
        /// An expression-bodied property, so each read builds a new instance with an empty login
        /// and zero-length password bytes.
        /// </summary>
        private static Win32Helpers.StoredCredentials LoggedOutCredentials =>
            new Win32Helpers.StoredCredentials
            {
                Login = "",
                EncryptedPassword = Encoding.UTF8.GetBytes("")
            };

        /// <summary>
        /// Compares the cache with the new value using ==, then replaces it and returns true; Store
        /// and Delete call this first and return on false, so nothing is written and no mediator
        /// event is raised.
        /// </summary>
        private bool UpdateCredentials(Win32Helpers.StoredCredentials creds)
        {
            if (_storedCredentials.Login == creds.Login &&
                _storedCredentials.EncryptedPassword == creds.EncryptedPassword)
                return false;

            _storedCredentials = creds;
            return true;
        }

        /// <summary>
        /// cred holds the basic username and password, and oAuthCred holds the same user with the
        /// token from the login response; only the token is written to the OAuth store.
        /// </summary>
        private void Store(Credential cred, Credential oAuthCred)
        {
            var winCreds = new Win32Helpers.StoredCredentials
            {
                Login = oAuthCred.User,
                EncryptedPassword = Encoding.UTF8.GetBytes(oAuthCred.Password)
            };

            if (!UpdateCredentials(winCreds))
                return;

            // Analytics are identified by the username only after the cache has changed.
            _analytics.Identify(new Dictionary<IdentityKey, object>()
            {
                {IdentityKey.Username, cred.User}
            });

            _oauthStore.Store(winCreds);
            // The raised Auth carries the basic username and password, not the token, and uses the
            // hub store address as its server.
            _authMediator.Raise(new Auth(cred.User, cred.Password, _hubStore.Address));
        }

        public void Delete()
        {
            if (!UpdateCredentials(LoggedOutCredentials))
                return;

            _oauthStore.Delete();
            _authMediator.Raise(Auth.LoggedOutFromServer(_hubStore.Address));
        }

        /// <summary>
        /// Sends the username and password as a dictionary body to Urls.Hub + /v2/users/login. A
        /// null response returns null and stores nothing; otherwise the returned token is paired
        /// with the user, stored and returned to the caller.
        /// </summary>
        public async Task<Credential> ValidateBasicCredentialsAsync(Credential cred)
        {
            var dict = new Dictionary<string, string> 
            {
                {"username", cred.User},
                {"password", cred.Password},
            };

            var resp = await _httpClientHelper.DoJsonRequestAsync<LoginResponse>(Urls.Hub + "/v2/users/login", dict);

            if (resp == null)
                return null;

            var oAuthCredentials = new Credential(cred.User, resp.Token);
            Store(cred, oAuthCredentials);
            return oAuthCredentials;
        }

        /// <summary>
        /// Maps the "token" field of the login response body.
        /// </summary>
        public class LoginResponse
        {
            [JsonProperty("token")]
            public string Token { get; set; }
        }
    }
}
