/*
 * Signs the local user out in two steps: it erases every credential listed in the Docker CLI
 * config through the credential helper and deletes that config, then deletes the cloud
 * credentials.
 */
using System.Diagnostics;
using System.IO;
using Docker.Core;
using Docker.WPF.DockerHub;
using Docker.WPF.ClientConfig;

namespace Docker.WPF
{
	public class LocalUserCleanup
	{
		private readonly CredentialManager _cloudCredentials;
		private readonly IDockerCLISettings _dockerCLISettings;

		public LocalUserCleanup(CredentialManager cloudCredentials, IDockerCLISettings dockerCLISettings)
		{
			_cloudCredentials = cloudCredentials;
			_dockerCLISettings = dockerCLISettings;
		}

		public void Proceed()
		{
			LogoutFromDockerCli();
			LogoutFromDockerCloud();
		}

		private void LogoutFromDockerCli()
		{
			if (File.Exists(Paths.DockerClientConfigFile))
			{
				var config = _dockerCLISettings.LoadConfig();
				// For each Auths entry, the helper is started with "erase" and the entry's key is
				// written to its standard input. Closing the input ends the request, and
				// WaitForExit makes the erasures run one after another.
				foreach (var authConfig in config.Auths)
				{
					var startInfo = new ProcessStartInfo
					{
						Arguments = "erase",
						FileName = Paths.DockerWincred,
						RedirectStandardInput = true,
						UseShellExecute = false,
						CreateNoWindow = true
					};

					using (var helper = Process.Start(startInfo))
					{
						helper.StandardInput.WriteLine(authConfig.Key);
						helper.StandardInput.Close();
						helper.WaitForExit();
					}
				}

				// Deleted only after every helper has exited. When the file is absent, no erase
				// runs, but cloud logout still happens.
				File.Delete(Paths.DockerClientConfigFile);
			}
		}

		private void LogoutFromDockerCloud()
		{
			_cloudCredentials.Delete();
		}
	}
}
