/*
 * Runs InstallWorkflow and UninstallWorkflow end to end on package zips built by
 * InstallerTestBase.Package, with program files and app data redirected into a per-test temporary
 * folder. Each test checks what the Recorder saw, the files under InstallPath, the product
 * registration read through D4WEnvironment.FromRegistry and the autostart Run value. The
 * "Installer" collection keeps these tests from running in parallel, because they change
 * process-wide environment variables and the current user's registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LightweightInstaller;
using Xunit;

namespace Docker.Tests.Installer
{
    [Collection("Installer")]
    public class InstallWorkflowTests : InstallerTestBase
    {
        [Fact]
        public async Task Install_UnpacksRunsActionsRegistersAndReportsSuccess()
        {
            // An OS prerequisite of ">= 1.0" is met on any OS version of at least 1.0, so the
            // install proceeds.
            var recorder = await Install(Package("100", @"{ ""type"": ""osversion"", ""expression"": "">= 1.0"" }"));

            // The first call is the options prompt listing the autostart action's description;
            // Recorder accepts the options on the spot.
            Assert.Equal("options: Start at login", recorder.Calls[0]);
            Assert.Equal($"success: Installation succeeded: {Path.Combine(InstallPath, "Docker for windows.exe")}", recorder.Last);
            Assert.Equal("cli", File.ReadAllText(Path.Combine(InstallPath, "resources", "bin", "docker.exe")));
            // The autostart action writes a Run value named App that points at App.exe in the
            // install folder.
            Assert.Equal(Path.Combine(InstallPath, "App.exe"), RunValue());
            var env = D4WEnvironment.FromRegistry();
            // Package sets displayVersion to "1.0." plus the build, so build 100 is registered as
            // 1.0.100.
            Assert.Equal(("100", "1.0.100", InstallPath), (env.Version, env.DisplayVersion, env.BasePath));
            Assert.Contains("\"version\": \"100\"", File.ReadAllText(Path.Combine(InstallPath, "installationmanifest.json")));
            Assert.True(File.Exists(Path.Combine(InstallPath, "Docker for windows Installer.exe")));
        }

        [Fact]
        public async Task Install_WithUnmetOsPrerequisite_FailsWithItsMessageAndInstallsNothing()
        {
            // Version 999.0 makes the prerequisite fail; autoConfirm answers prompts without
            // asking.
            var workflow = new InstallWorkflow(Package("100",
                @"{ ""type"": ""osversion"", ""expression"": "">= 999.0"", ""errorMessage"": ""Needs a newer Windows"" }"), null, null, LogManager, autoConfirm: true);
            var recorder = await Run(workflow);

            Assert.Equal("failure: Installation failed: one pre-requisite is not fullfilled: Needs a newer Windows", recorder.Last);
            // The exit code is a private field, so it is read through reflection; 1 marks the
            // failed run.
            Assert.Equal(1, typeof(InstallWorkflow).GetField("_exitCode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(workflow));
            // The rollback is logged to Root/install.log, the file LogManager writes to.
            Assert.Contains("Rollbacking component LightweightInstaller.DownloadStep", File.ReadAllText(Path.Combine(Root, "install.log")));
            Assert.False(Directory.Exists(InstallPath));
            Assert.Null(D4WEnvironment.FromRegistry());
            Assert.Null(RunValue());
        }

        /// <summary>
        /// Both with no known version and with the installed one, reinstalling build 100 reports up
        /// to date.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("100")]
        public async Task Install_SameBuildAgain_ReportsUpToDate(string knownVersion)
        {
            await Install(Package("100"));

            var recorder = await Install(Package("100"), knownVersion);

            Assert.Equal($"success: Existing installation is up to date: {Path.Combine(InstallPath, "Docker for windows.exe")}", recorder.Last);
        }

        [Fact]
        public async Task Install_FailingStep_RollsBackTheStepsDone()
        {
            // Registration cannot write the manifest where a folder of its name stands.
            Directory.CreateDirectory(Path.Combine(InstallPath, "installationmanifest.json"));

            // Registration fails because the manifest path is a folder, and the rollback must undo
            // the earlier steps.
            var recorder = await Install(Package("100"));

            Assert.StartsWith("failure: Installation failed: ", recorder.Last);
            Assert.False(File.Exists(Path.Combine(InstallPath, "resources", "bin", "docker.exe")));
            Assert.False(File.Exists(Path.Combine(InstallPath, "App.exe")));
            Assert.False(File.Exists(Path.Combine(InstallPath, "Docker for windows Installer.exe")));
            Assert.Null(RunValue());
            Assert.Null(D4WEnvironment.FromRegistry());
        }

        [Fact]
        public async Task Install_NewerBuild_UninstallsTheOldOneFirst()
        {
            // The empty actions list leaves out autostart, so the first install shows no options
            // prompt and writes no Run value.
            await Install(Package("100", actions: ""));
            // A stray file that only a full uninstall of build 100 would remove.
            File.WriteAllText(Path.Combine(InstallPath, "old.dll"), "");

            // 101 is above 100, so the old build is removed before the new one is unpacked.
            var recorder = await Install(Package("101"));

            Assert.StartsWith("success: Installation succeeded", recorder.Last);
            Assert.False(File.Exists(Path.Combine(InstallPath, "old.dll")));
            Assert.Equal("101", D4WEnvironment.FromRegistry().Version);
            Assert.Equal(Path.Combine(InstallPath, "App.exe"), RunValue());
        }

        [Fact]
        public async Task Install_ExePackageWithNothingInstalled_StartsItWithInstall()
        {
            // A path to an executable, not a zip, is handled by running that program.
            var recorder = await Install(Docker.Core.Paths.DockerWincred);

            Assert.Equal(new[] { "hide", "close" }, recorder.Calls);
            // The last Executing line must end in ".exe install " with a trailing space.
            Assert.Matches(@"Executing: .*\.exe install $", File.ReadAllLines(Path.Combine(Root, "install.log")).Last(l => l.Contains("Executing: ")));
        }

        [Fact]
        public async Task Uninstall_RemovesFilesRunValueAndRegistration()
        {
            await Install(Package("100"));

            // uninstallFirst is false, so the workflow performs the uninstall itself.
            var recorder = await Run(new UninstallWorkflow(LogManager, uninstallFirst: false));

            // After a successful uninstall the success message carries an empty executable path.
            Assert.Equal("success: Uninstallation succeeded: ", recorder.Last);
            Assert.False(File.Exists(Path.Combine(InstallPath, "resources", "bin", "docker.exe")));
            Assert.False(File.Exists(Path.Combine(InstallPath, "installationmanifest.json")));
            Assert.Null(RunValue());
            Assert.Null(D4WEnvironment.FromRegistry());
        }

        [Fact]
        public async Task Uninstall_WhenNothingInstalled_ReportsFailure()
        {
            var recorder = await Run(new UninstallWorkflow(LogManager, uninstallFirst: false));

            // Without a registration, uninstall reports that nothing is installed.
            Assert.Equal("failure: Uninstallation failed: Nothing is installed", recorder.Last);
        }
    }
}
