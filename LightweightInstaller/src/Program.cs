/*
 * Entry point. The first argument picks install or uninstall, and anything else prints the usage
 * and exits with 1. The log file comes from --log-output-file, or defaults to install.log under
 * Paths.LocalRoamingApplicationData. The chosen workflow then runs inside the WPF wizard, and
 * Application.Run's result becomes the process exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace LightweightInstaller
{
    static class Program
    {
        const string Usage = @"Usage:
  LightweightInstaller install [-package P] [--confirm] [--append-logs] [--unattended] [--log-output-file=""F""] [--uninstall-info-file=""F""]
  LightweightInstaller uninstall [--append-logs] [--log-output-file=""F""]";

        /// <summary>
        /// WPF windows need the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var command = args.FirstOrDefault();
            if (command != "install" && command != "uninstall")
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            // Each argument is split at its first '=' only, so "--log-output-file=C:\a=b.log"
            // keeps "C:\a=b.log". Surrounding quotes are trimmed, and the first such argument
            // wins.
            var logFile = args.Where(a => a.StartsWith("--log-output-file=")).Select(a => a.Split(new[] { '=' }, 2)[1].Trim('"')).FirstOrDefault()
                          ?? Path.Combine(Paths.LocalRoamingApplicationData, "install.log");
            var logManager = new FileLogManager(logFile, args.Contains("--append-logs"));
            IWizardStateMachine workflow = command == "install"
                ? new InstallWorkflow(Package(args), null, null, logManager, args.Contains("--confirm"), args)
                : new UninstallWorkflow(logManager, uninstallFirst: false);
            return RunWizard(workflow);
        }

        /// <summary>
        /// The package after -package; otherwise a .zip embedded in the installer, as "res:NAME";
        /// otherwise null, and the wizard asks for one.
        /// </summary>
        static string Package(string[] args)
        {
            // A trailing "-package" with no value after it is ignored, and the lookup falls
            // through to embedded .zip resources.
            var index = Array.IndexOf(args, "-package");
            if (index >= 0 && index + 1 < args.Length)
            {
                return args[index + 1];
            }
            return typeof(Program).Assembly.GetManifestResourceNames()
                .Where(n => n.EndsWith(".zip")).Select(n => "res:" + n).FirstOrDefault();
        }

        /// <summary>
        /// Kept apart from Main so that only this method needs WPF.
        /// </summary>
        static int RunWizard(IWizardStateMachine workflow)
        {
            return new Application().Run(new WizardWindow(workflow));
        }
    }
}
