/*
 * Reads the installed environment from the registry, undoes the manifest's actions from last to
 * first, deletes the install folder and unregisters the product, recording the removed version in
 * Info. Initialize must precede ProcessAsync, since progress and results go through the callback.
 * This workflow never asks for a package or options, so those handlers are empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    /// <summary>
    /// Removes the installed product: undoes the actions of its installationmanifest.json, deletes
    /// its files and its registration. With uninstallFirst it is the first half of an update: it
    /// reports nothing and lets failures reach the install.
    /// </summary>
    class UninstallWorkflow : IWizardStateMachine
    {
        IWizardVisualStateCallback _callback;
        readonly ILogManager _logManager;
        readonly ILog _log;
        readonly bool _uninstallFirst;

        public string Title => "Uninstalling";

        /// <summary>
        /// What the next install gets; set once the uninstall succeeded, empty when an update finds
        /// nothing installed.
        /// </summary>
        public UninstallInfo Info { get; private set; }

        public UninstallWorkflow(ILogManager logManager, bool uninstallFirst)
        {
            _logManager = logManager;
            _log = _logManager.GetLog("UninstallWorkflow");
            _uninstallFirst = uninstallFirst;
        }

        public void Initialize(IWizardVisualStateCallback callback)
        {
            _callback = callback;
        }

        public void OnPackageSelected(string packagePath, string build, string humanVersion, bool forceUpdate)
        {
        }

        public void OnOptionsSelected()
        {
        }

        public async Task ProcessAsync(CancellationToken cancelToken)
        {
            var env = D4WEnvironment.FromRegistry();
            // Progress is built before the try so the catch can report its version. With nothing
            // installed the version is "", and the wizard then leaves it out of the result title.
            var progress = new WizardProgress(env?.DisplayVersion ?? "") { MainText = "Uninstalling..." };
            try
            {
                // Info here has a null Version, so its Serialize writes no file and returns "".
                if (env == null && _uninstallFirst)
                {
                    Info = new UninstallInfo();
                    return;
                }
                if (env == null)
                {
                    throw new InvalidOperationException("Nothing is installed");
                }
                _callback.SetProgressState(progress);
                _log.LogOut($"Uninstalling {env.DisplayVersion} ({env.Version}) from {env.BasePath}");

                // The manifest is read from the installed copy, so what is undone matches what was
                // installed. A missing or unreadable file throws before anything is removed.
                var manifest = Manifest.FromJson(File.ReadAllText(Path.Combine(env.BasePath, ExtractManifestStep.ManifestFileName)));
                // Each action gets the install folder and its own log before UndoAsync. An action
                // that throws ends the loop, leaving the files and the registration in place.
                foreach (var action in Enumerable.Reverse(manifest.Actions))
                {
                    action.BasePath = env.BasePath;
                    action.Log = _logManager.GetLog($"UninstallWorkflow-{action.GetType().Name}");
                    _log.LogOut("Removing component " + action.GetType());
                    await action.UndoAsync();
                }

                progress.SubText = "Removing files";
                // Failed deletes inside DeleteFiles are only logged, so unregistration and setting
                // Info still happen after a partial removal.
                DeleteFiles(env.BasePath);
                RegisterProductStep.Unregister();
                Info = new UninstallInfo { Version = env.Version };
                _log.LogOut("Uninstalled");
                if (!_uninstallFirst)
                {
                    _callback.SetSuccessMessage(progress.Version, "Uninstallation succeeded", null);
                }
            }
            catch (Exception ex) when (!_uninstallFirst)
            {
                // Reached only when not updating. During an update the filter lets the exception
                // propagate, and Info stays null.
                _log.LogError("Uninstallation failed", ex);
                _callback.SetFailureMessage(progress.Version, "Uninstallation failed", ex.Message);
            }
        }

        /// <summary>
        /// A file that cannot go, such as the running installer, is logged and left.
        /// </summary>
        void DeleteFiles(string basePath)
        {
            // Files go one by one so each failure is logged by name. Directory.Delete then removes
            // the folders and is logged if anything was left behind.
            foreach (var file in Directory.GetFiles(basePath, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    _log.LogError($"Failed to delete {file}: {ex.Message}");
                }
            }
            try
            {
                Directory.Delete(basePath, true);
            }
            catch (Exception ex)
            {
                _log.LogError($"Failed to delete {basePath}: {ex.Message}");
            }
        }
    }
}
