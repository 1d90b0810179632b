// Stand-in for the backend service and its VM (engine, Kubernetes driver, file sharing, version
// packs). It serves the backend pipe, logs each request and answers it plainly; it only unpacks an
// installed version pack where the tray app looks for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Usage: Backend.exe PIPE [--error ACTION=TEXT]... [--result ACTION=VALUE]...
    /// Each request and reply is a 4-byte little-endian length, then UTF-8 JSON: the request
    /// {"action": "...", "arguments": {...}}, the reply {"error": "", "result": ...}. --error makes
    /// ACTION answer TEXT as its error; --result makes it answer VALUE (JSON, or else a string).
    /// </summary>
    public static class Program
    {
        private const int Listeners = 4;

        private static readonly Dictionary<string, string> Errors = new Dictionary<string, string>();

        private static readonly Dictionary<string, JToken> Results = new Dictionary<string, JToken>
        {
            { "LinuxBackendStarted", true },
            { "GetVhdSize", 64L * 1024 * 1024 * 1024 },
            { "Mount", "mounted" }
        };

        public static void Main(string[] args)
        {
            var pipeName = args[0];
            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                var pair = args[i + 1].Split(new[] { '=' }, 2);
                if (args[i] == "--error")
                {
                    Errors[pair[0]] = pair[1];
                }
                else if (args[i] == "--result")
                {
                    Results[pair[0]] = ParseValue(pair[1]);
                }
            }

            Log($"Serving pipe {pipeName}");
            Task.WaitAll(Enumerable.Range(0, Listeners).Select(_ => Task.Run(() => Listen(pipeName))).ToArray());
        }

        private static JToken ParseValue(string value)
        {
            try
            {
                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {
                return value;
            }
        }

        private static async Task Listen(string pipeName)
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    await pipe.WaitForConnectionAsync();
                    try
                    {
                        byte[] request;
                        while ((request = await ReadMessage(pipe)) != null)
                        {
                            var reply = Encoding.UTF8.GetBytes(Answer(JObject.Parse(Encoding.UTF8.GetString(request))).ToString(Formatting.None));
                            await pipe.WriteAsync(BitConverter.GetBytes(reply.Length), 0, 4);
                            await pipe.WriteAsync(reply, 0, reply.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        Log($"Connection dropped: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Null at the end of the stream.
        /// </summary>
        private static async Task<byte[]> ReadMessage(Stream stream)
        {
            var size = await ReadFully(stream, 4);
            return size == null ? null : await ReadFully(stream, BitConverter.ToInt32(size, 0));
        }

        private static async Task<byte[]> ReadFully(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var chunk = await stream.ReadAsync(buffer, read, count - read);
                if (chunk == 0)
                {
                    return null;
                }
                read += chunk;
            }
            return buffer;
        }

        private static JObject Answer(JObject request)
        {
            var action = (string)request["action"];
            var arguments = request["arguments"] as JObject;
            var logged = (JObject)arguments?.DeepClone();
            if (logged?["password"]?.Type == JTokenType.String)
            {
                logged["password"] = "***";
            }
            Log($"{action} {logged?.ToString(Formatting.None)}");

            Errors.TryGetValue(action, out var error);
            Results.TryGetValue(action, out var result);
            if (action == "InstallVersionPack" && error == null)
            {
                error = InstallVersionPack((string)arguments["archivePath"]);
            }
            return new JObject { ["error"] = error ?? "", ["result"] = result };
        }

        /// <summary>
        /// Unpacks the archive into the folder named by its version.json, under the user's
        /// application-data folder as the tray app's Paths.VersionPackFolder resolves it.
        /// </summary>
        private static string InstallVersionPack(string archivePath)
        {
            try
            {
                string version;
                using (var zip = new ZipFile(archivePath))
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("version.json"))))
                {
                    version = (string)JObject.Parse(reader.ReadToEnd())["name"];
                }
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Docker", "version-packs", version);
                new FastZip().ExtractZip(archivePath, folder, null);
                Log($"Version pack {version} installed in {folder}");
                return "";
            }
            catch (Exception e)
            {
                return $"Cannot install the version pack {archivePath}: {e.Message}";
            }
        }

        private static void Log(string message)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}");
        }
    }
}
