/*
 * Keeps Docker registry logins in step between the app and the CLI config file with its credential
 * helper. Changes from the cloud federation mediator go through OnCredentialChanges, which stores
 * or erases the secret with the helper executable and adds or removes the server under auths.
 * Edits to the config directory, seen by a FileSystemWatcher, go through OnChanged, which rereads
 * the file and raises a DockerLoginCredential on the other mediator for each server whose state
 * changed. Both paths share _loginsHash and run under _changesLock, and each skips servers whose
 * recorded hash already matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Docker.Core;
using Docker.WPF.DockerHub;
using Newtonsoft.Json;

namespace Docker.WPF.ClientConfig
{
    /// <summary>
    /// A login for one registry server; a logged-out state is marked by a sentinel user name rather
    /// than by null.
    /// </summary>
    public class DockerLoginCredential : Credential
    {
        public string Server { get; }

        public DockerLoginCredential(string user, string password, string server) : base(user, password)
        {
            Server = server;
        }

        public DockerLoginCredential(Auth auth) : base(auth.User, auth.Password)
        {
            Server = auth.Server;
        }

        /// <summary>
        /// The sentinel string fills both user and password, while IsLoggedOut tests only the user.
        /// </summary>
        public static DockerLoginCredential LoggedOutFromServer(string server)
        {
            return new DockerLoginCredential(_loggedOutString, _loggedOutString, server);
        }

        private static string _loggedOutString = "---Logged Out---";

        public bool IsLoggedOut => User == _loggedOutString;

        public override string ToString()
        {
            return $"{User}:********** - server:{Server}";
        }
    }

    public class DockerLogin
    {
        private readonly Cmd _cmd;

        /// <summary>
        /// Maps each server URL to the hash code of the last credential seen for it, so
        /// UpdateLoginHash can drop repeated notifications.
        /// </summary>
        private readonly Dictionary<string, int> _loginsHash;

        private FileSystemWatcher _watcher;

        private readonly Mediator<DockerLoginCredential> _dockerLoginCredentialMediator;
        private readonly Mediator<Auth> _cloudFederationCredentialMediator;
        private readonly IFiles _files;
        private readonly IDockerCLISettings _dockerCLISettings;
        private readonly object _changesLock = new object();

        public DockerLogin(Cmd cmd,
            Mediator<DockerLoginCredential> dockerLoginCredentialMediator,
            Mediator<Auth> cloudFederationCredentialMediator,
            IFiles files,
            IDockerCLISettings cliSettings)
        {
            _cmd = cmd;

            _dockerLoginCredentialMediator = dockerLoginCredentialMediator;
            _cloudFederationCredentialMediator = cloudFederationCredentialMediator;
            _cloudFederationCredentialMediator.Register(OnCredentialChanges);

            _files = files;

            _loginsHash = new Dictionary<string, int>();

            _watcher = new FileSystemWatcher();
            var location = new FileInfo(Paths.DockerClientConfigFile).DirectoryName;
            // FileSystemWatcher.Path rejects a directory that does not exist, so it is created
            // first; the watcher covers the whole directory and OnChanged filters by file name.
            Directory.CreateDirectory(location);
            _watcher.Path = location;
            _watcher.NotifyFilter = NotifyFilters.LastWrite;
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.EnableRaisingEvents = true;

            _dockerCLISettings = cliSettings;
        }

        /// <summary>
        /// Watcher events arrive on worker threads; the lock keeps this handler from interleaving
        /// with OnCredentialChanges over _loginsHash and the config file.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (e.Name != "config.json")
            {
                return;
            }

            try
            {
                lock (_changesLock)
                {
                    CliSettings loadedDockerCLISettings = _dockerCLISettings.LoadConfig();

                    // First pass: each server listed in auths has its credential read from the
                    // helper, and the credential is raised only when its hash differs from the
                    // recorded one, as for a newly added server.
                    foreach (string serverUrl in loadedDockerCLISettings.Auths.Keys)
                    {
                        DockerLoginCredential cred;
                        if (loadedDockerCLISettings.Auths.Keys.Contains(serverUrl))
                        {
                            try
                            {
                                cred = GetCredentialFromStore(serverUrl);
                            }
                            catch
                            {
                                // A failed store lookup skips only this server; it is checked
                                // again on the next change.
                                continue;
                            }
                        }
                        else
                        {
                            cred = DockerLoginCredential.LoggedOutFromServer(serverUrl);
                        }

                        if (UpdateLoginHash(cred))
                        {
                            _dockerLoginCredentialMediator.Raise(cred);
                        }
                    }

                    // Second pass walks a copy of the keys, because UpdateLoginHash writes to
                    // _loginsHash and changing a dictionary while enumerating it throws. A server
                    // no longer listed in auths is recorded as logged out and raised once.
                    foreach (string serverUrl in new Dictionary<string, int>(_loginsHash).Keys)
                    {
                        if (!loadedDockerCLISettings.Auths.Keys.Contains(serverUrl))
                        {
                            if (UpdateLoginHash(Auth.LoggedOutFromServer(serverUrl)))
                            {
                                _dockerLoginCredentialMediator.Raise(DockerLoginCredential.LoggedOutFromServer(serverUrl));
                            }
                        }
                    }
                }
            }
            catch
            {
                /* Silently fail */
            }
        }

        /// <summary>
        /// Returns at once when the credential matches the recorded hash for its server. Otherwise
        /// a logout erases the helper entry and drops the auths key, and a login stores the secret
        /// and lists the server. In both cases credsStore is set to "wincred" before saving.
        /// </summary>
        public void OnCredentialChanges(Auth cred)
        {
            lock (_changesLock)
            {
                if (!UpdateLoginHash(cred))
                {
                    return;
                }

                CliSettings dockerCLISettings = _dockerCLISettings.LoadConfig();

                if (cred.IsLoggedOut)
                {
                    RemoveCredentialFromStore(cred.Server);
                    dockerCLISettings.Auths.Remove(cred.Server);
                }
                else
                {
                    SetCredentialInStore(new DockerLoginCredential(cred));
                    // An entry already listed for the server is replaced.
                    dockerCLISettings.Auths[cred.Server] = new object();
                }

                dockerCLISettings.CredsStore = "wincred";
                _dockerCLISettings.SaveConfig(dockerCLISettings);
            }
        }

        /// <summary>
        /// Records the new hash and returns true when the server is unseen or its hash differs, and
        /// returns false on a repeat. The Auth overload below applies the same rule to the same
        /// map.
        /// </summary>
        private bool UpdateLoginHash(DockerLoginCredential cred)
        {
            if (_loginsHash.Keys.Contains(cred.Server) && _loginsHash[cred.Server] == cred.GetHashCode())
            {
                return false;
            }

            _loginsHash[cred.Server] = cred.GetHashCode();
            return true;
        }

        private bool UpdateLoginHash(Auth cred)
        {
            if (_loginsHash.Keys.Contains(cred.Server) && _loginsHash[cred.Server] == cred.GetHashCode())
            {
                return false;
            }

            _loginsHash[cred.Server] = cred.GetHashCode();
            return true;
        }

        /// <summary>
        /// A non-zero exit throws with the helper's error output. On success stdout must be JSON
        /// with Username and Secret keys; a missing key throws KeyNotFoundException.
        /// </summary>
        private DockerLoginCredential GetCredentialFromStore(string url)
        {
            // Each helper call waits at most 500 ms for the process to finish (Cmd.Run's timeout
            // argument).
            var result = _cmd.Run(Paths.DockerWincred, "get", url, 500);

            if (result.ExitCode != 0)
            {
                throw new DockerException(result.ErrorOutput);
            }

            var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.StandardOutput);
            return new DockerLoginCredential(data["Username"] as string, data["Secret"] as string, url);
        }

        /// <summary>
        /// ServerURL, Username and Secret go to the helper's store call as one JSON payload.
        /// </summary>
        private void SetCredentialInStore(DockerLoginCredential cred)
        {
            var payload = JsonConvert.SerializeObject(new { ServerURL = cred.Server, Username = cred.User, Secret = cred.Password });
            var result = _cmd.Run(Paths.DockerWincred, "store", payload, 500);
            if (result.ExitCode != 0)
            {
                throw new DockerException(result.ErrorOutput);
            }
        }

        /// <summary>
        /// Reports success as a zero exit code instead of throwing.
        /// </summary>
        private bool RemoveCredentialFromStore(string url)
        {
            var result = _cmd.Run(Paths.DockerWincred, "erase", url, 500);

            return result.ExitCode == 0;
        }
    }
}
