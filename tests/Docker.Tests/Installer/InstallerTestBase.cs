/*
 * Sets up a shared installer test environment: each test gets its own temporary Root, with
 * PROGRAMFILES, XDG_CONFIG_HOME and APPDATA pointed inside it and a FileLogManager writing
 * Root/install.log. Package builds a package zip in Root, Run drives a workflow with a Recorder as
 * its visual callback, and Install wraps Run around InstallWorkflow. Cleanup removes the product
 * registration and the Run value both in the constructor and in Dispose. InstallerCollection turns
 * off parallel runs for the tests that use it, because environment variables are process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using LightweightInstaller;
using Microsoft.Win32;
using Xunit;

namespace Docker.Tests.Installer
{
    [CollectionDefinition("Installer", DisableParallelization = true)]
    public class InstallerCollection
    {
    }

    /// <summary>
    /// A temporary PROGRAMFILES and application-data folder per test; the product's registration
    /// and Run value (the Mono registry is one per machine and user) are removed afterwards.
    /// </summary>
    public abstract class InstallerTestBase : IDisposable
    {
        /// <summary>
        /// The current user's Run key, from which programs start at login.
        /// </summary>
        protected const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The default package action: an optional autostart of App.exe whose description appears
        /// in the options prompt.
        /// </summary>
        protected const string AutoStartJson = @"{ ""type"": ""autostart"", ""exe"": ""App.exe"", ""description"": ""Start at login"", ""optional"": true }";
        /// <summary>
        /// The previous environment values, kept so that Dispose can restore them.
        /// </summary>
        readonly string _oldProgramFiles = Environment.GetEnvironmentVariable("PROGRAMFILES");
        readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string _oldAppData = Environment.GetEnvironmentVariable("APPDATA");
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
        internal readonly FileLogManager LogManager;

        protected InstallerTestBase()
        {
            Directory.CreateDirectory(Root);
            // InstallPath expands %PROGRAMFILES%, so installs land under Root/pf.
            Environment.SetEnvironmentVariable("PROGRAMFILES", Path.Combine(Root, "pf"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "config"));
            LogManager = new FileLogManager(Path.Combine(Root, "install.log"), false);
            // Cleanup also runs here, so leftovers from an earlier test do not affect this one.
            Cleanup();
        }

        /// <summary>
        /// The path is expanded on every access, so it always follows the current PROGRAMFILES
        /// value.
        /// </summary>
        protected static string InstallPath => Environment.ExpandEnvironmentVariables(@"%PROGRAMFILES%\Docker\Docker");

        /// <summary>
        /// A package zip: the manifest, the program and one file in a subfolder.
        /// </summary>
        protected string Package(string version, string prerequisites = "", string actions = AutoStartJson)
        {
            var source = Path.Combine(Root, "src-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "resources", "bin"));
            // prerequisites and actions are inserted as raw JSON into their arrays, so callers
            // pass zero or more comma-separated objects; the display version becomes "1.0." plus
            // the version.
            File.WriteAllText(Path.Combine(source, "installationmanifest.json"),
                $@"{{ ""version"": ""{version}"", ""displayVersion"": ""1.0.{version}"", ""channel"": ""test"", ""channelUrl"": ""http://127.0.0.1/"",
                     ""prerequisites"": [ {prerequisites} ], ""actions"": [ {actions} ] }}");
            File.WriteAllText(Path.Combine(source, "App.exe"), "program");
            File.WriteAllText(Path.Combine(source, "resources", "bin", "docker.exe"), "cli");
            var zip = source + ".zip";
            // Recursion is on, so resources/bin/docker.exe is packed together with the top-level
            // files.
            new FastZip().CreateZip(zip, source, true, null);
            return zip;
        }

        internal async Task<Recorder> Run(IWizardStateMachine workflow)
        {
            var recorder = new Recorder(workflow);
            // Initialize must come before ProcessAsync so that every callback reaches the
            // recorder.
            workflow.Initialize(recorder);
            await workflow.ProcessAsync(CancellationToken.None);
            return recorder;
        }

        internal Task<Recorder> Install(string package, string knownVersion = null) =>
            Run(new InstallWorkflow(package, knownVersion, null, LogManager, autoConfirm: true));

        protected static object RunValue()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                // Answers null when either the key or the App value is missing.
                return key?.GetValue("App");
            }
        }

        static void Cleanup()
        {
            RegisterProductStep.Unregister();
            // CreateSubKey opens the key or creates it, and DeleteValue with false does not throw
            // when App is absent.
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                key.DeleteValue("App", false);
            }
        }

        public void Dispose()
        {
            Cleanup();
            Environment.SetEnvironmentVariable("PROGRAMFILES", _oldProgramFiles);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Environment.SetEnvironmentVariable("APPDATA", _oldAppData);
            // Deletes Root and everything under it, including the fake program files folder.
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Records what the workflow shows; answers every question yes and keeps the offered options.
    /// </summary>
    class Recorder : IWizardVisualStateCallback
    {
        readonly IWizardStateMachine _workflow;
        /// <summary>
        /// Each callback adds one string in the order the workflow makes its calls; Last throws if
        /// none were made.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public Recorder(IWizardStateMachine workflow)
        {
            _workflow = workflow;
        }

        public string Last => Calls.Last();

        public void SetPromptForPackages() => Calls.Add("packages");
        public void SetFailureMessage(string version, string title, string details) => Calls.Add($"failure: {title}: {details}");
        public void SetSuccessMessage(string version, string message, string exePath) => Calls.Add($"success: {message}: {exePath}");
        /// <summary>
        /// Every confirmation is answered yes, so a prompt never stops the run.
        /// </summary>
        public bool AskForConfirmation(string message, string title)
        {
            Calls.Add("ask");
            return true;
        }
        /// <summary>
        /// Progress updates are not recorded.
        /// </summary>
        public void SetProgressState(WizardProgress progress)
        {
        }
        public void Hide() => Calls.Add("hide");
        public void CloseWithoutConfirm() => Calls.Add("close");
        public void SetPromptOptions(List<PromptOption> options)
        {
            Calls.Add("options: " + string.Join(", ", options.Select(o => o.Description)));
            // The offered options are kept as given and confirmed at once, which lets the workflow
            // continue.
            _workflow.OnOptionsSelected();
        }
    }
}
