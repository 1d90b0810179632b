/*
 * Login window for Docker Hub. It prefills the username from the hub store, ignoring the explicit
 * logout flag. It sends the typed credentials to ICredentialManager for validation. On success it
 * clears the logged-out setting and closes; on failure it marks both fields red and empties the
 * password box.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Docker.Core;
using Docker.WPF.Tracking;

namespace Docker.WPF.DockerHub
{
    public partial class LoginDialog : Window
    {
        private readonly ICredentialManager _credManager;
        private readonly ISettingsLoader _settingsLoader;
        private readonly IAnalytics _analytics;
        private readonly IVersion _version;

        public LoginDialog(ICredentialManager credManager, ISettingsLoader settingsLoader, IAnalytics analytics, IVersion version)
        {
            _credManager = credManager;
            _settingsLoader = settingsLoader;
            _analytics = analytics;
            _version = version;

            InitializeComponent();

            // Lets the window receive keyboard input when it is shown modelessly from a Windows
            // Forms host.
            ElementHost.EnableModelessKeyboardInterop(this);

            var creds = _credManager.LoadHubCredentials(respectLoggedOutPolicy:false);
            if (creds != null)
            {
                txtUserName.Text = creds.User;
            }
        }

        private void OnGoToDockerHub(object sender, RoutedEventArgs e)
        {
            _analytics.Track(AnalyticEvents.ActionLoginGoToDockerCloud);
            // Opens the Hub site in the default browser, with the escaped informational version
            // embedded in the utm_source query value.
            Process.Start($"https://hub.docker.com/?utm_source=docker4win_{System.Uri.EscapeDataString(_version.Informational)}&utm_medium=account_create&utm_campaign=referral");
        }

        private async void OnLogin(object sender, RoutedEventArgs e)
        {
            var cred = new Credential(txtUserName.Text, txtPassword.Password);

            // Disables the whole window while validation is awaited, so a second click cannot
            // start a parallel login.
            IsEnabled = false;
            var oAuthCreds = await _credManager.ValidateBasicCredentialsAsync(cred);
            IsEnabled = true;

            if (oAuthCreds != null)
            {
                _analytics.Track(AnalyticEvents.ActionLoginSucceded);

                // Clearing the flag lets LoadHubCredentials() without arguments return the stored
                // credentials again.
                _settingsLoader.SaveChanges(s =>
                {
                    s.SwarmFederationExplicitlyLoggedOut = false;
                });

                Close();
            }
            else
            {
                txtUserName.BorderBrush = new SolidColorBrush(Colors.Red);
                txtPassword.BorderBrush = new SolidColorBrush(Colors.Red);

                // Only the password is cleared; the username stays in place for another try.
                txtPassword.Password = "";
            }
        }
    }

}
