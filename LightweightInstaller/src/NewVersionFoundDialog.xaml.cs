/*
 * Shows that a newer build is available, with its release notes, and lets the user install it,
 * ignore it or skip that build. Installing relaunches the current executable elevated with an
 * install command for the download URL, forwarding the log file flag and, when unattended,
 * "--unattended". Accepted tells the caller after closing whether an install process was started.
 */
using System.Windows;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace LightweightInstaller
{
    /// <summary>
    /// Interaction logic for NewVersionFoundDialog.xaml
    /// </summary>
    public partial class NewVersionFoundDialog : Window
    {
        readonly string _productName;
        readonly string _url;
        readonly string _html;
        readonly string _build;
        readonly ILogManager _logManager;
        readonly ILog _log;
        readonly string _additionalFlags;
        public bool Accepted { get; set; }

        public NewVersionFoundDialog(string productName, string build, string humanVersion, string html, string url, bool unattended, ILogManager logManager)
        {
            InitializeComponent();
            _productName = productName;
            _url = url;
            _html = html;
            _build = build;
            _logManager = logManager;
            _log = _logManager.GetLog<NewVersionFoundDialog>();

            // NavigateToString loads the release notes HTML, which raises ReleaseNotes_Navigating
            // with a null Uri.
            this.NewVersionLabel.Text = string.Format("Docker for Windows {0} (build: {1}) is available.", humanVersion, build);
            this.ReleaseNotes.NavigateToString(html);
            // Forward the logfile to our child process
            _additionalFlags = _logManager.ForwardingArg;
            if(unattended)
            {
                // Unattended runs accept as soon as the window is activated, without user input.
                Activated += AutoAccept;
                _additionalFlags += " --unattended";
            }
        }

        void AutoAccept(object sender, EventArgs e)
        {
            btnInstall_Click(sender, null);
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            Accepted = false;
            Close();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // Relaunches this same executable elevated to run the install; the dialog then closes
            // and does not wait for it. A declined elevation prompt closes it as not accepted.
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            var exeArgs = $"install -package {QuoteArgument(_url)} --confirm --append-logs {_additionalFlags}";
            var ps = new ProcessStartInfo(exePath, exeArgs);
            ps.Verb = "runas";
            ps.UseShellExecute = true;
            _log.LogOut($"Executing: {exePath} {exeArgs}");
            try
            {
                Process.Start(ps);
                Accepted = true;
            }
            catch (Win32Exception ex)
            {
                _log.LogError("Install not started", ex);
            }
            Close();
        }

        /// <summary>
        /// Quotes one argument for the Windows command-line parser: backslashes are doubled only
        /// before a quote or the closing quote, and each quote is escaped, e.g. C:\a\ becomes
        /// "C:\a\\" and a"b becomes "a\"b". Null gives "".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            var sb = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in arg ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private void btnSkipBuild_Click(object sender, RoutedEventArgs e)
        {
            // Stores the build number under a per-product key in the current user's registry, so
            // that build can be recognised as skipped.
            using (var ck = Registry.CurrentUser.CreateSubKey($@"Software\Docker Inc.\{_productName}", true))
            {
                ck.SetValue("IgnoreBuild", _build);
            }

            Accepted = false;
            Close();
        }

        private void ReleaseNotes_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if(e.Uri == null)
            {
                return;
            }

            // Any link the user follows is cancelled in the control and opened by the shell with
            // its default handler.
            e.Cancel = true;
            Process.Start(e.Uri.ToString());
        }
    }
}
