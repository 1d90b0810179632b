/*
 * Manages version packs for the GUI: which pack is enabled, installing archives, reading their
 * manifests and switching packs. The enabled pack's name lives in settings, where an empty value
 * means the default version. Its manifest is cached in a field that Initialize fills and each
 * switch refreshes. Installing and enabling go through the backend client, and enabling also
 * rewrites the pack and disk path in settings and restarts the VM. The same object answers the GUI
 * API commands vp and install-VP and is passed to the install window it opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Docker.Core;
using Docker.Core.backend;
using Docker.Core.VersionPacks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace Docker.WPF.VersionPack
{
    public class VersionPacksHelper : IVersionPacksHelper, IGuiApiServerRequestHandler
    {
        private readonly Logger _logger;
        private readonly IBackendClient _backendClient;
        private readonly ITaskQueue _taskQueue;
        private readonly IVersionPackConfigLoader _configLoader;
        private readonly ISettingsLoader _settingsLoader;
        private readonly IActions _actions;
        private readonly IGuiApiServer _guiApiServer;
        
        /// <summary>
        /// Null until Initialize runs, and null whenever the default version is enabled.
        /// </summary>
        private VersionPackManifest _enabledVersionPackManifest;

        public VersionPacksHelper(IBackendClient backendClient, ITaskQueue taskQueue, IVersionPackConfigLoader configLoader, ISettingsLoader settingsLoader, IActions actions, IGuiApiServer guiApiServer)
        {
            _logger = new Logger(GetType());
            _backendClient = backendClient;
            _taskQueue = taskQueue;
            _configLoader = configLoader;
            _settingsLoader = settingsLoader;
            _actions = actions;
            _guiApiServer = guiApiServer;
        }

        public void Initialize()
        {
            var version = GetEnabledVersionPack();
            _enabledVersionPackManifest = ParseVersionPackManifest(version);
        }

        public void RegisterHandlers()
        {
            _guiApiServer.Register("vp", this);
            _guiApiServer.Register("install-VP", this);
        }

        /// <summary>
        /// install-VP only opens the window and replies at once with an empty string; the install
        /// happens later in the window. Any other command gets a null task instead of an exception.
        /// </summary>
        public Task<object> ProcessBackendRequest(GuiBackendRequest request)
        {
            switch (request.Command)
            {
                case "install-VP":
                    OpenInstallationWindows(request.Archive);
                    return Task.FromResult((object)"");
                case "vp":
                    return ProcessVpRequest(request);
            }
            return null;
        }

        /// <summary>
        /// An archive, when present, is installed before any version is enabled, so one request can
        /// install a pack and switch to it. An install error throws and skips the enable. The reply
        /// names the pack that is enabled afterwards.
        /// </summary>
        private async Task<object> ProcessVpRequest(GuiBackendRequest request)
        {
            var archive = request.Archive;
            if (!string.IsNullOrEmpty(archive))
            {
                InstallVersionPack(archive);
            }
                
            var version = request.Version;
            if (!string.IsNullOrEmpty(version))
            {
                await DoEnableVersionPack(version);
            }
            return new Dictionary<string, string>
            {
                {"status", "OK"}, { "versionPack", GetEnabledVersionPack() }
            };
        }

        /// <summary>
        /// Runs the switch through the task queue; the queued action blocks until the switch
        /// completes, including the VM restart task.
        /// </summary>
        public Task EnableVersionPack(string version)
        {
            _logger.Info("Enabling version pack: " + version);
            return _taskQueue.Queue(() => DoEnableVersionPack(version).Wait());
        }

        /// <summary>
        /// Empty settings count as the default version, so asking for the version already in effect
        /// returns a completed task and changes nothing.
        /// </summary>
        private Task DoEnableVersionPack(string version)
        {
            var settings = _settingsLoader.Get();
            var vp = settings.VersionPack;
            if (string.IsNullOrEmpty(vp))
            {
                vp = VersionPackUtils.DefaultVersion;
            }
            if (version == vp)
            {
                return Task.CompletedTask;
            }

            _backendClient.EnableVersionPack(version);

            // The disk path comes from the config entry for this version when that entry exists
            // with a non-empty DiskPath; otherwise GetDefaultDiskPath supplies it. Settings and
            // the cached manifest are both updated before the VM restart starts, and the task
            // returned is that restart.
            var config = GetConfig();
            _settingsLoader.SaveChanges((s) =>
            {
                s.VersionPack = version;
                s.DiskPath = config.Versions.ContainsKey(version) && !string.IsNullOrEmpty(config.Versions[version].DiskPath)
                    ? config.Versions[version].DiskPath
                    : GetDefaultDiskPath(version);
            });
            _enabledVersionPackManifest = ParseVersionPackManifest(version);
            return _actions.RestartVm(s => {});
        }

        /// <summary>
        /// The default version has no manifest and gives null; other versions read version.json
        /// from their pack folder.
        /// </summary>
        private VersionPackManifest ParseVersionPackManifest(string version)
        {
            if (VersionPackUtils.IsDefaultVersion(version))
            {
                return null;
            }
            var metadataFile = Path.Combine(Paths.VersionPackFolder(version), "version.json");

            return VersionPackUtils.ParseManifest(metadataFile);
        }

        public VersionPackManifest GetEnabledVersionPackManifest()
        {
            return _enabledVersionPackManifest;
        }

        /// <summary>
        /// Reads settings on every call, so the result reflects a switch at once.
        /// </summary>
        public string GetEnabledVersionPack()
        {
            var vp = _settingsLoader.Get().VersionPack;
            if (!string.IsNullOrEmpty(vp))
            {
                return vp;
            }
            return VersionPackUtils.DefaultVersion;
        }

        public void OpenInstallationWindows(string archivePath)
        {
            // The window is created through the application dispatcher because WPF windows must be
            // built on the UI thread; each call opens a new window.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var wnd = new VersionPackInstallWindow(this);
                wnd.StartInstallation(archivePath);
            });
        }

        /// <summary>
        /// Retrieve manifest from archive without installing anything
        /// </summary>
        /// <param name="archivePath">Version pack archive</param>
        /// <returns>Manifest</returns>
        public VersionPackManifest ExtractManifest(string archivePath)
        {
            try
            {
                var fastZip = new FastZip();
                var path = GetTemporaryDirectory();

                // The file filter extracts only entries whose names end in version.json, into a
                // new temporary directory. The manifest is then read from that directory's root.
                fastZip.ExtractZip(archivePath, path, @"version\.json$");
            
                var manifestPath = Path.Combine(path, "version.json");
                VersionPackManifest manifest;
                using (TextReader reader = File.OpenText(manifestPath))
                {
                    manifest = JsonConvert.DeserializeObject<VersionPackManifest>(reader.ReadToEnd());
                }
                // The extracted copy is needed only for this read.
                Directory.Delete(path, true);
                return manifest;
            }
            catch (Exception e)
            {
                // Logs the full exception and rethrows it unchanged, so the install window can
                // show its message.
                _logger.Error($"Error while extracting manifest from {archivePath}: {e}");
                throw;
            }
        }

        /// <summary>
        /// A non-empty Error from the backend is logged and thrown as an Exception carrying that
        /// text; an empty one means success.
        /// </summary>
        public void InstallVersionPack(string archivePath)
        {
            var result = _backendClient.InstallVersionPack(archivePath);

            if (!string.IsNullOrEmpty(result.Error))
            {
                _logger.Error("Error installing version pack from " + archivePath + ": " + result.Error);
                throw new Exception("Error installing version pack: " + result.Error);
            }
        }

        public VersionPackConfig GetConfig()
        {
            return _configLoader.Load();
        }

        /// <summary>
        /// Example: an empty name or the default version uses the default VHDX directory from the
        /// actions; a version "x" gets a VM disk file inside the pack folder for "x".
        /// </summary>
        private string GetDefaultDiskPath(string version)
        {
            if (string.IsNullOrEmpty(version) || version == VersionPackUtils.DefaultVersion)
            {
                return _actions.GetDefaultVhdxDirectory();
            }
            return Path.Combine(Paths.VersionPackFolder(version), "MobyLinuxVM.vhdx");
        }

        private static string GetTemporaryDirectory()
        {
            // A random file name under the system temp path gives a directory name that is
            // unlikely to collide with other calls.
            var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(tempPath);
            return tempPath;
        }
    }
}
