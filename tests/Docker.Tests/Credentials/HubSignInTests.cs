/*
 * The constructor writes the hub data and picks a free port, starts Hub.exe on it and waits for
 * its first output line, and points the three variables at the stub and the test folder. Only then
 * does it resolve DockerLogin and the credential manager. Dispose kills the stub and restores the
 * saved variables. Some tests act as the client does, writing config.json and calling the
 * credential helper, then poll with Eventually for the manager's reaction. Others call
 * ValidateBasicCredentialsAsync directly and check what it leaves in the helper, config.json and
 * the analytics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Docker.Core;
using Docker.Core.di;
using Docker.WPF;
using Docker.WPF.ClientConfig;
using Docker.WPF.DockerHub;
using Docker.WPF.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docker.Tests.Credentials
{
    /// <summary>
    /// Each test runs stubs/Hub on a free loopback port with DOCKER_HUB_URL pointing at it, and has
    /// its own client config folder and credential store; DockerLogin and CredentialManager are
    /// joined through the shared mediators as the program joins them.
    /// </summary>
    public class HubSignInTests : IDisposable
    {
        /// <summary>
        /// The server key that config.json and the helper use for the hub; requests themselves go
        /// to DOCKER_HUB_URL.
        /// </summary>
        private const string HubAddress = "https://index.docker.io/v1/";
        /// <summary>
        /// A page size of 2 spreads alice's five orgs over three pages (2, 2, 1) and acme's three
        /// repositories over two (api and db, then ui); alice has only "web".
        /// </summary>
        private const string HubData = @"{
            ""page_size"": 2,
            ""users"": [ { ""username"": ""alice"", ""password"": ""alice-password"",
                ""orgs"": [ { ""orgname"": ""acme"" }, { ""orgname"": ""beta"" }, { ""orgname"": ""gamma"" }, { ""orgname"": ""delta"" }, { ""orgname"": ""omega"" } ] } ],
            ""repositories"": { ""alice"": [ { ""name"": ""web"" } ], ""acme"": [ { ""name"": ""api"" }, { ""name"": ""db"" }, { ""name"": ""ui"" } ] }
        }";
        private static readonly string[] Variables = { "DOCKER_HUB_URL", "DOCKER_CONFIG", "ADVAPI32_CREDENTIALS_DIR" };

        /// <summary>
        /// Read before any variable is changed, so Dispose can put back each value, including null,
        /// which removes a variable that was unset.
        /// </summary>
        private readonly string[] _savedVariables = Variables.Select(Environment.GetEnvironmentVariable).ToArray();
        private readonly string _folder = Path.Combine(TestEnvironment.Root, "hub-" + Guid.NewGuid().ToString("N"));
        private readonly string _store;
        private readonly Container _container = new Container();
        private readonly RecordingAnalytics _analytics = new RecordingAnalytics();
        private readonly Process _hub;
        private readonly ICredentialManager _manager;

        public HubSignInTests()
        {
            _store = Path.Combine(_folder, "credentials");
            Directory.CreateDirectory(_store);
            File.WriteAllText(Path.Combine(_folder, "hub.json"), HubData);
            // Binding to port 0 lets the system pick a free port; stopping the listener frees it
            // for Hub.exe.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _hub = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hub.exe"), $"\"{Path.Combine(_folder, "hub.json")}\" {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stub prints its "Listening" line only after the listener has started, so reading
            // it keeps requests from going out too early.
            _hub.StandardOutput.ReadLine();

            Environment.SetEnvironmentVariable("DOCKER_HUB_URL", $"http://127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("DOCKER_CONFIG", Path.Combine(_folder, "config"));
            Environment.SetEnvironmentVariable("ADVAPI32_CREDENTIALS_DIR", _store);

            _container.Register(new Mediator<Auth>());
            _container.Register(new Mediator<DockerLoginCredential>());
            _container.Register<IAnalytics>(_analytics);
            // Resolved only so that DockerLogin exists in the container alongside the manager and
            // the mediators registered above; the instance is not kept.
            _container.Get<DockerLogin>();
            _manager = _container.Get<ICredentialManager>();
        }

        public void Dispose()
        {
            // Killed without waiting for exit; the environment is restored right after.
            _hub.Kill();
            _hub.Dispose();
            for (var i = 0; i < Variables.Length; i++)
            {
                Environment.SetEnvironmentVariable(Variables[i], _savedVariables[i]);
            }
        }

        [Fact]
        public async Task ClientLoginToTheHubSignsInAndKeepsTheToken()
        {
            ClientLogin(HubAddress);

            // Sign-in follows the files written by ClientLogin asynchronously, so the token is
            // polled for.
            await Eventually(() => _manager.LoadOauthCredentials() != null);
            var token = _manager.LoadOauthCredentials();
            Assert.Equal("alice", token.User);
            Assert.Equal("alice", _analytics.Username);
            // Listing without a namespace gives the signed-in user's repositories, and for alice
            // that is only "web".
            var repos = await new DockerHubApi(token, _container.Get<IHttpClientHelper>()).GetTop25ReposAsync();
            Assert.Equal(new[] { "web" }, repos.Results.Select(r => r.Name));
        }

        [Fact]
        public async Task ClientLogoutFromTheHubSignsOut()
        {
            ClientLogin(HubAddress);
            await Eventually(() => _manager.LoadOauthCredentials() != null);

            // Emptying "auths" is what the client's logout leaves, and the manager must drop the
            // token in reaction.
            File.WriteAllText(Paths.DockerClientConfigFile, "{\"auths\": {}}");

            await Eventually(() => _manager.LoadOauthCredentials() == null);
        }

        [Fact]
        public void StoredHubLoginIsHiddenAfterAnExplicitSignOut()
        {
            HelperStore(HubAddress);
            Assert.Equal("alice-password", _manager.LoadHubCredentials().Password);

            var settings = new SettingsLoader();
            // The flag is saved through SettingsLoader and reset in the finally block, so it does
            // not outlast this test.
            settings.SaveChanges(s => s.SwarmFederationExplicitlyLoggedOut = true);
            try
            {
                Assert.Null(_manager.LoadHubCredentials());
                // Passing respectLoggedOutPolicy: false bypasses the logged-out flag, so the
                // stored login shows again.
                Assert.Equal("alice", _manager.LoadHubCredentials(respectLoggedOutPolicy: false).User);
            }
            finally
            {
                settings.SaveChanges(s => s.SwarmFederationExplicitlyLoggedOut = false);
            }
        }

        [Fact]
        public async Task WrongPasswordKeepsNothing()
        {
            // The stub answers 401 for a wrong password, so validation gives null, and the checks
            // below show that no token, identity or stored credential follows.
            Assert.Null(await _manager.ValidateBasicCredentialsAsync(new Credential("alice", "wrong")));

            Assert.Null(_manager.LoadOauthCredentials());
            Assert.Null(_analytics.Username);
            Assert.Empty(Directory.GetFiles(_store));
        }

        [Fact]
        public async Task SignInFromTheAppReachesTheHelperAndConfigJson()
        {
            await _manager.ValidateBasicCredentialsAsync(new Credential("alice", "alice-password"));

            // The helper's "get" command takes the server address as input and prints the stored
            // JSON with Username and Secret.
            var stored = JObject.Parse(Helper("get", HubAddress).StandardOutput);
            Assert.Equal("alice", (string)stored["Username"]);
            Assert.Equal("alice-password", (string)stored["Secret"]);
            var config = new CliSettings().LoadConfig();
            Assert.Equal(new[] { HubAddress }, config.Auths.Keys);
            Assert.Equal("wincred", config.CredsStore);
        }

        /// <summary>
        /// An empty file and a config that already lists the hub must both end with exactly one
        /// auth entry and credsStore "wincred".
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{\"auths\": {\"" + HubAddress + "\": {}}}")]
        public async Task SignInFromTheAppOverAnExistingConfigJsonSavesIt(string config)
        {
            Paths.EnsureParentDirectoryIsCreated(Paths.DockerClientConfigFile);
            File.WriteAllText(Paths.DockerClientConfigFile, config);

            await _manager.ValidateBasicCredentialsAsync(new Credential("alice", "alice-password"));

            Assert.Equal(new[] { HubAddress }, new CliSettings().LoadConfig().Auths.Keys);
            Assert.Equal("wincred", new CliSettings().LoadConfig().CredsStore);
        }

        [Fact]
        public async Task HubApiListsEveryOrgAcrossPagesAndTheRepos()
        {
            var token = await _manager.ValidateBasicCredentialsAsync(new Credential("alice", "alice-password"));
            var api = new DockerHubApi(token, _container.Get<IHttpClientHelper>());

            // Five orgs at page size 2 come back complete and in order only if the call follows
            // "next" through pages 1, 2 and 3.
            var orgs = await api.GetAllOrgsAsync();
            // The stub's page size of 2 caps this first page at api and db; TotalCount is the
            // stub's "count" of 3, and GetNextPageAsync follows "next" to page 2 for ui.
            var repos = await api.GetTop25ReposAsync("acme");

            Assert.Equal(new[] { "acme", "beta", "gamma", "delta", "omega" }, orgs.Select(o => o.OrgName));
            Assert.Equal(new[] { "api", "db" }, repos.Results.Select(r => r.Name));
            Assert.Equal(3, repos.TotalCount);
            Assert.Equal(new[] { "ui" }, (await api.GetNextPageAsync(repos)).Results.Select(r => r.Name));
        }

        [Fact]
        public async Task LocalUserCleanupErasesLoginsConfigAndToken()
        {
            // A second registry makes the cleanup remove more than the hub's helper entry and
            // config key.
            ClientLogin(HubAddress, "registry.example.com");
            await Eventually(() => _manager.LoadOauthCredentials() != null);

            _container.Get<LocalUserCleanup>().Proceed();

            Assert.Empty(Directory.GetFiles(_store));
            Assert.Null(_manager.LoadOauthCredentials());
            Assert.Empty(new CliSettings().LoadConfig().Auths);
        }

        /// <summary>
        /// What the client does on login: the helper stores each server's login, then config.json
        /// lists the servers under "auths".
        /// </summary>
        private static void ClientLogin(params string[] servers)
        {
            foreach (var server in servers)
            {
                HelperStore(server);
            }
            // Each server maps to an empty object under "auths", and credsStore "wincred" names
            // the helper that keeps the passwords.
            File.WriteAllText(Paths.DockerClientConfigFile, JsonConvert.SerializeObject(new { auths = servers.ToDictionary(s => s, s => new object()), credsStore = "wincred" }));
        }

        private static void HelperStore(string server) =>
            Helper("store", JsonConvert.SerializeObject(new { ServerURL = server, Username = "alice", Secret = "alice-password" }));

        private static Cmd.Result Helper(string command, string input) => new Cmd().Run(Paths.DockerWincred, command, input, 5000);

        /// <summary>
        /// Checks up to 100 times at 100 ms intervals (about 10 s), then asserts once more, so a
        /// condition never met fails the test.
        /// </summary>
        private static async Task Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        private class RecordingAnalytics : IAnalytics
        {
            public object Username { get; private set; }

            public void Track(AnalyticEvents analyticEvent, IDictionary<string, object> additionalProperties = null)
            {
            }

            public void Identify(IDictionary<IdentityKey, object> additionalTraits = null)
            {
                // Only the username trait is recorded; Track ignores every event.
                Username = additionalTraits[IdentityKey.Username];
            }
        }
    }
}
