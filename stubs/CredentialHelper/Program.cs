// Stand-in for the credential helper program (docker-credential-wincred) at Paths.DockerWincred:
// store, get and erase over Docker.Win32Helpers.CredentialStore, one generic credential per server
// URL, with the credential-helper protocol's JSON on standard input and output.
using System;
using System.Text;
using Docker.Win32Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CredentialHelper
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var input = Console.In.ReadToEnd();
            switch (args.Length == 1 ? args[0] : null)
            {
                case "store":
                    var login = JObject.Parse(input);
                    new CredentialStore((string)login["ServerURL"]).Store(new StoredCredentials { Login = (string)login["Username"], EncryptedPassword = Encoding.UTF8.GetBytes((string)login["Secret"]) });
                    return 0;
                case "get":
                    var serverUrl = input.Trim();
                    if (!new CredentialStore(serverUrl).TryLoad(out var stored))
                    {
                        Console.Error.WriteLine("credentials not found in native keychain");
                        return 1;
                    }
                    Console.Write(new JObject { ["ServerURL"] = serverUrl, ["Username"] = stored.Login, ["Secret"] = Encoding.UTF8.GetString(stored.EncryptedPassword) }.ToString(Formatting.None));
                    return 0;
                case "erase":
                    new CredentialStore(input.Trim()).Delete();
                    return 0;
                // Unlike the real docker-credential-wincred, which also answers "list" and
                // "version", this stub treats those as usage errors and exits with 1.
                default:
                    Console.Error.WriteLine("Usage: docker-credential-wincred <store|get|erase>");
                    return 1;
            }
        }
    }
}
