/*
 * Runs one install from package choice to product registration. It waits for a package path, given
 * to the constructor or later through OnPackageSelected, downloads it to a temp file and branches
 * on the package kind. MSI and prepackaged EXE packages are handed to an elevated msiexec or to
 * the downloaded installer, and the window closes; other packages go through HandleD4WPackage,
 * which extracts a manifest, checks prerequisites, uninstalls an older version, unpacks, runs the
 * manifest actions and registers the product. Each step that succeeds is pushed on _doneSteps, so
 * a cancel or error undoes them newest first through Rollback. Initialize must come before
 * ProcessAsync, because every status change goes through the stored callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace LightweightInstaller
{
    public static class InstallSideEffects
    {
        public static bool MustLogoff { get; set; }
    }

    class InstallWorkflow : IWizardStateMachine
    {
        IWizardVisualStateCallback _callback;
        readonly ILogManager _logManager;
        readonly bool _autoConfirm;
        readonly IList<string> _additionalArgs;
        /// <summary>
        /// A step is pushed only after its DoAsync returns, so Rollback never undoes a step that
        /// did not complete.
        /// </summary>
        Stack<IStep> _doneSteps = new Stack<IStep>();
        ILog _log;

        WizardProgress _progress;
        string _knownPackageVersion;
        string _knownPackageDisplayVersion;
        bool _updateEvenIfNotSuperior;
        /// <summary>
        /// Completed by the constructor or by OnPackageSelected; TrySetResult keeps the first path
        /// and ignores later ones.
        /// </summary>
        TaskCompletionSource<string> _packagePathPromise = new TaskCompletionSource<string>();
        /// <summary>
        /// ProcessAsync waits on this only when optional features are prompted; OnOptionsSelected
        /// releases it.
        /// </summary>
        TaskCompletionSource<bool> _optionsSelectedPromise = new TaskCompletionSource<bool>();
        int _exitCode;
        readonly UninstallInfo _uninstallInfo;
        readonly bool _unattended;

        public string InstallPath
        {
            get
            {
                return Environment.ExpandEnvironmentVariables(@"%PROGRAMFILES%\Docker\Docker");
            }
        }

        public string Title => "Installing Docker for Windows";

        public InstallWorkflow(string package, string packageVersion, string packageDisplayVersion, ILogManager logManager,
            bool autoConfirm = false, IList<string> additionalArgs = null)
        {
            if (package != null)
            {
                _packagePathPromise.TrySetResult(package);
            }
            _knownPackageVersion = packageVersion;
            _knownPackageDisplayVersion = packageDisplayVersion;

            _logManager = logManager;
            _autoConfirm = autoConfirm;
            _additionalArgs = additionalArgs ?? new string[0];
            _log = _logManager.GetLog("InstallWorkflow");

            // Needs an exact "--unattended" argument; the uninstall info flag below is matched as
            // a substring instead.
            _unattended = _additionalArgs.ToList().Find(e => e == "--unattended") != null;

            var uninstallInfoJsonPath = _additionalArgs.ToList().Find(e => e.Contains("--uninstall-info-file="));
            if (uninstallInfoJsonPath != null)
            {
                var path = uninstallInfoJsonPath.Split(new[] { '=' }, 2)[1]
                                   .Trim(new[] { '\"' }); // remove quote
                _uninstallInfo = UninstallInfo.DeserializeAndDelete(path, _log);
            }

            _exitCode = 0;
        }

        public void Initialize(IWizardVisualStateCallback callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Called from the package prompt; it also replaces _progress so the version shown is the
        /// one the user picked.
        /// </summary>
        public void OnPackageSelected(string packagePath, string build, string humanVersion, bool forceUpdate)
        {
            _updateEvenIfNotSuperior = forceUpdate;
            _knownPackageVersion = build;
            _knownPackageDisplayVersion = humanVersion;
            _packagePathPromise.TrySetResult(packagePath);
            _progress = new WizardProgress(humanVersion);
        }

        public void OnOptionsSelected()
        {
            _optionsSelectedPromise.TrySetResult(true);
        }

        public async Task ProcessAsync(CancellationToken cancelToken)
        {
            _progress = new WizardProgress(_knownPackageDisplayVersion ?? "");

            // The prompt is shown only when no path is known yet; the await below then blocks
            // until a package is chosen.
            if (_packagePathPromise.Task.Status != TaskStatus.RanToCompletion)
            {
                _log.LogOut("Prompting for package selection");
                _callback.SetPromptForPackages();
            }

            var packagePath = await _packagePathPromise.Task;
            // An empty path or an early cancel returns here without rollback and without reaching
            // the unattended exit call at the end.
            if (string.IsNullOrEmpty(packagePath) || cancelToken.IsCancellationRequested)
            {
                _log.LogOut("Installation cancelled");
                _callback.SetFailureMessage(_progress.Version, "Installation canceled", "");
                return;
            }
            _log.LogOut("Using package: " + packagePath);

            try
            {
                var env = D4WEnvironment.FromRegistry();

                // A known package version allows the up-to-date check before any download; with no
                // version it waits until the manifest is read.
                if (env != null && _knownPackageVersion != null)
                {
                    var isUpdateNeeded = _updateEvenIfNotSuperior ||
                                         IsVersionSuperior(env.Version, _knownPackageVersion);

                    // We can skip download in this situation
                    _log.LogOut("Existing installation found and selected package version is known");
                    // When no update is needed and the known version is not the literal "1", it
                    // reports success pointing at the installed executable and stops.
                    if (!isUpdateNeeded && _knownPackageVersion != "1")
                    {
                        _log.LogOut("Existing installation is up to date");
                        _callback.SetSuccessMessage(_progress.Version, "Existing installation is up to date",
                            Path.Combine(env.BasePath, "Docker for windows.exe"));
                        return;
                    }

                    // A refusal throws OperationCanceledException, which the handler below turns
                    // into a rollback of an empty stack and exit code 1.
                    if (!_autoConfirm && !_callback.AskForConfirmation(
                            $"Do you want to replace your current version of Docker for Windows {env.DisplayVersion} ({env.Version}) with this new one {_knownPackageDisplayVersion} ({_knownPackageVersion})?",
                            "Are you sure?"))
                    {
                        _log.LogOut("User canceled update");
                        throw new OperationCanceledException();
                    }

                    _log.LogOut("Updating");
                }

                // "res:" paths stay D4WPackage with no suffix; otherwise the last four characters
                // pick the kind, e.g. ".../pkg.msi" gives LegacyMsi, ".exe" gives PrePackagedExe,
                // and ".zip" stays D4WPackage while still suffixing the temp file.
                PackageKind packageKind = PackageKind.D4WPackage;
                string localPackagePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (!packagePath.StartsWith("res:"))
                {
                    var ext = packagePath.Substring(packagePath.Length - 4);
                    localPackagePath += ext; //Assuming in downloadable packages the extension is already set
                    if (String.Equals(".msi", ext, StringComparison.InvariantCultureIgnoreCase))
                        packageKind = PackageKind.LegacyMsi;
                    if (String.Equals(".exe", ext, StringComparison.InvariantCultureIgnoreCase))
                        packageKind = PackageKind.PrePackagedExe;
                }

                var downloadStep = new DownloadStep(_progress)
                {
                    BasePath = InstallPath,
                    InputPath = packagePath,
                    OutputPath = localPackagePath,
                    Log = _logManager.GetLog("InstallWorkflow-DownloadStep")
                };

                _callback.SetProgressState(downloadStep.Progress);

                try
                {
                    _log.LogOut("Downloading");
                    await downloadStep.DoAsync(cancelToken);
                }
                catch (Exception ex)
                {
                    _log.LogError("Download failed.", ex);
                    throw;
                }
                _doneSteps.Push(downloadStep);

                cancelToken.ThrowIfCancellationRequested();

                // We actually put that code after downloading because we don't wan't user to consent uninstall if download fail
                // Uninstall consent is done in HandleD4WPackage
                switch (packageKind)
                {
                    case PackageKind.D4WPackage:
                        await HandleD4WPackage(cancelToken, localPackagePath, env);
                        break;

                    case PackageKind.LegacyMsi:
                        _callback.Hide();
                        // msiexec runs elevated through the shell, and the wait happens on a pool
                        // thread so the hidden window's thread stays free.
                        await Task.Run(() =>
                        {
                            var p = Process.Start(new ProcessStartInfo
                            {
                                FileName = "msiexec",
                                Arguments = $"/i \"{localPackagePath}\" LAUNCH_APPLICATION_ON=\"1\"",
                                Verb = "runas",
                                UseShellExecute = true
                            });
                            p.WaitForExit();
                        });

                        _callback.CloseWithoutConfirm();
                        break;

                    case PackageKind.PrePackagedExe:
                        // The older version is removed first, and its UninstallInfo goes to the
                        // new installer through a serialized file.
                        var uninstallInfo = await PerformUninstall(cancelToken);

                        _callback.Hide();
                        await Task.Run(() =>
                        {
                            var serializedUninstallInfo = uninstallInfo.Serialize(_log);
                            _log.LogOut(uninstallInfo.ToString());
                            // The trailing space separates this flag from the forwarded flags that
                            // follow.
                            var uninstallFileArg = string.IsNullOrEmpty(serializedUninstallInfo) ? "" : $@"--uninstall-info-file=""{serializedUninstallInfo}"" ";

                            // Only "--" flags without "package" in them are forwarded, e.g.
                            // "--unattended" passes but "--package=x" does not.
                            var fileArgs = string.Join(" ", _additionalArgs.Where((a) => a.StartsWith("--") && !a.Contains("package")).ToList());
                            var p = new ProcessStartInfo
                            {
                                FileName = localPackagePath,
                                Arguments = $"install {uninstallFileArg}{fileArgs}",
                                UseShellExecute = true
                            };
                            _log.LogOut($"Executing: {p.FileName} {p.Arguments}");
                            var proc = Process.Start(p);
                            proc.WaitForExit();
                        });
                        _callback.CloseWithoutConfirm();
                        break;
                }

                try
                {
                    // Runs only when no exception was thrown; a failed delete is just logged.
                    File.Delete(localPackagePath);
                }
                catch (Exception ex)
                {
                    _log.LogOut($"Failed to delete package: {ex.Message}");
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel at any point after the path is known undoes the completed steps,
                // reports cancellation and sets exit code 1.
                await Rollback();
                _callback.SetFailureMessage(_progress.Version, "Installation canceled", "");
                _exitCode = 1;
            }
            catch (Exception ex)
            {
                _log.LogError("Installation failed", ex);
                await Rollback();
                _callback.SetFailureMessage(_progress.Version, "Installation failed", ex.Message + "\n" + ex.StackTrace);
                _exitCode = 1;
            }

            if (_unattended)
            {
                // In unattended mode the process ends here with the exit code, which is 1 after
                // any caught failure.
                Environment.Exit(_exitCode);
            }
        }

        /// <summary>
        /// Undoes steps newest first; a step that throws is logged, stops the loop and leaves older
        /// steps in place, and the failure that led here is still reported.
        /// </summary>
        async Task Rollback()
        {
            if (_progress != null)
            {
                _progress.IsIndeterminate = true;
                _progress.MainText = "Rollbacking...";
            }
            while (_doneSteps.Count > 0)
            {
                // The step is popped before undoing, so a step whose undo throws is not retried.
                var step = _doneSteps.Pop();
                _log.LogOut("Rollbacking component " + step.GetType());
                try
                {
                    await step.UndoAsync();
                }
                catch (Exception ex)
                {
                    _log.LogError("Rollback failed", ex);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs an UninstallWorkflow on the same callback and returns its Info, which later goes to
        /// each manifest action or is serialized for the EXE installer.
        /// </summary>
        async Task<UninstallInfo> PerformUninstall(CancellationToken cancelToken)
        {
            _log.LogOut("Uninstalling previous version in update mode");
            var uninstallWorkflow = new UninstallWorkflow(_logManager, uninstallFirst: true);
            uninstallWorkflow.Initialize(_callback);
            await uninstallWorkflow.ProcessAsync(cancelToken);
            return uninstallWorkflow.Info;
        }

        async Task HandleD4WPackage(CancellationToken cancelToken, string localPackagePath, D4WEnvironment existingEnv)
        {
            var manifestStep = new ExtractManifestStep(_progress)
            {
                BasePath = InstallPath,
                PackagePath = localPackagePath
            };

            try
            {
                _log.LogOut("Exracting manifest");
                await manifestStep.DoAsync(cancelToken);
            }
            catch (Exception ex)
            {
                _log.LogError("Manifest extraction failed", ex);
                throw;
            }

            var manifest = manifestStep.Manifest;
            _log.LogOut("Checking prerequisites");
            // A failed prerequisite rolls back the download and sets the exit code to 1; the
            // manifest step is not pushed yet, as it leaves nothing to undo.
            foreach (var prerequisite in manifest.PreRequisites)
            {
                if (!prerequisite.IsFullFilled)
                {
                    _log.LogError("Pre-requisite failed: " + prerequisite.ErrorMessage);
                    await Rollback();
                    _callback.SetFailureMessage(_progress.Version, "Installation failed: one pre-requisite is not fullfilled",
                        prerequisite.ErrorMessage);
                    _exitCode = 1;
                    return;
                }
            }

            // Pushed only after every prerequisite passes.
            _doneSteps.Push(manifestStep);

            cancelToken.ThrowIfCancellationRequested();

            // Starts from the info read from the command line and is replaced when an existing
            // install is uninstalled below.
            var uninstallInfo = _uninstallInfo;
            if (existingEnv != null)
            {
                // Repeats the version check with the manifest version, which is known here even
                // for packages whose version was not known before download.
                var isUpdateNeeded = _updateEvenIfNotSuperior || IsVersionSuperior(existingEnv.Version, manifest.Version);
                if (!isUpdateNeeded && _knownPackageVersion != "1" && manifest.Version != "1")
                {
                    _callback.SetSuccessMessage(_progress.Version, "Existing installation is up to date",
                        Path.Combine(existingEnv.BasePath, "Docker for windows.exe"));
                    return;
                }

                // Asks only when _knownPackageVersion was null, since ProcessAsync already asked
                // before downloading when it was set.
                if (!_autoConfirm && _knownPackageVersion == null
                    && !_callback.AskForConfirmation(
                        $"Do you want to replace your current version of Docker for Windows {existingEnv.DisplayVersion} ({existingEnv.Version}) with this new one {manifest.DisplayVersion} ({manifest.Version})?",
                        "Are you sure?"))
                {
                    _log.LogOut("User canceled update");
                    throw new OperationCanceledException();
                }

                uninstallInfo = await PerformUninstall(cancelToken);
            }

            // From here on the manifest's versions are the ones shown in later prompts and
            // messages.
            _knownPackageDisplayVersion = manifest.DisplayVersion;
            _knownPackageVersion = manifest.Version;

            var legacyUninstaller = new LegacyUninstaller();
            if (legacyUninstaller.IsLegacyPackagedInstalled)
            {
                _log.LogOut("Msi based installation found, prompting user");

                // This prompt is shown even with auto-confirm on; a refusal, or an install still
                // found after uninstalling, throws a cancel and triggers rollback.
                if (
                    !_callback.AskForConfirmation(
                        $"Do you want to replace your current version of Docker for Windows with this new one {manifest.DisplayVersion} ({manifest.Version})?",
                        "Are you sure?"))
                {
                    _log.LogOut("User canceled update");
                    throw new OperationCanceledException();
                }
                _log.LogOut("Uninstalling msi based installation, with special flag");
                legacyUninstaller.Uninstall();
                if (legacyUninstaller.IsLegacyPackagedInstalled)
                {
                    _log.LogError("MSI Uninstall failed");
                    throw new OperationCanceledException();
                }
            }

            // Optional features are offered only in interactive runs with no existing settings
            // file; reading SettingsJson creates its folder as a side effect.
            if(!_unattended && !File.Exists(Paths.SettingsJson))
            {
                var promptedSteps = manifest.Actions.Where(a => a.IsOptional)
                    .Select(s => (PromptOption)new StepPromptOption(s)).ToList();

                cancelToken.ThrowIfCancellationRequested();

                if(promptedSteps.Count > 0)
                {
                    _log.LogOut("Prompting for optional features");
                    _callback.SetPromptOptions(promptedSteps);
                    await _optionsSelectedPromise.Task;
                }
            }

            cancelToken.ThrowIfCancellationRequested();

            var unpackStep = new UnpackArtifactsStep(_progress)
            {
                BasePath = InstallPath,
                PackagePath = localPackagePath,
            };

            _callback.SetProgressState(unpackStep.Progress);
            try
            {
                _log.LogOut("Unpacking artifacts");
                await unpackStep.DoAsync(cancelToken);
            }
            catch (Exception ex)
            {
                _log.LogError("Unpacking failed", ex);
                throw;
            }

            _doneSteps.Push(unpackStep);

            cancelToken.ThrowIfCancellationRequested();

            if (_progress != null)
            {
                _progress.IsIndeterminate = true;
                _progress.MainText = "Installing...";
                _progress.SubText = "Installing components";
            }

            _callback.SetProgressState(_progress);

            // Required actions always run, and optional ones only while Enabled; ToArray takes the
            // list once before any action runs.
            foreach (var action in manifest.Actions.Where(a => !a.IsOptional || a.Enabled).ToArray())
            {
                // BasePath, Info and Log are set before DoAsync, because actions such as
                // AutoStartAction build paths from BasePath.
                action.BasePath = InstallPath;
                action.Info = uninstallInfo;
                action.Log = _logManager.GetLog($"InstallWorkflow-{action.GetType().Name}");
                try
                {
                    _log.LogOut("Deploying component " + action.GetType());
                    await action.DoAsync(cancelToken);
                }
                catch (Exception ex)
                {
                    _log.LogError($"Component {action.GetType()} failed", ex);
                    throw;
                }
                _doneSteps.Push(action);

                cancelToken.ThrowIfCancellationRequested();
            }

            var copySelfStep = new AddSelfStep("Docker for windows Installer.exe") { BasePath = InstallPath };

            try
            {
                _log.LogOut("Deploying launcher");
                await copySelfStep.DoAsync(cancelToken);
            }
            catch (Exception ex)
            {
                _log.LogError("Failed to deploy launcher", ex);
                throw;
            }
            _doneSteps.Push(copySelfStep);

            try
            {
                _log.LogOut("Registering product");
                // Registration is not pushed as a step, but if it throws, everything pushed before
                // it is rolled back.
                RegisterProductStep.Register(InstallPath, manifestStep.Manifest, manifestStep.ManifestJson);
            }
            catch (Exception ex)
            {
                _log.LogError("Failed to register product", ex);
                throw;
            }
            // The path shown is read back from the registry that registration has just written.
            _callback.SetSuccessMessage(_progress.Version, "Installation succeeded",
                Path.Combine(D4WEnvironment.FromRegistry().BasePath, "Docker for windows.exe"));
        }

        static bool IsVersionSuperior(string existingVer, string newVer)
        {
            var comparer = new BuildComparer();
            // The installed version comes first and the candidate second; the result says whether
            // the candidate is newer.
            return comparer.IsVersionSuperior(existingVer, newVer);
        }
    }
}
