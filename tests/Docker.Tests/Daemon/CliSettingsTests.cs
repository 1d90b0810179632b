/*
 * Checks how CliSettings reads config.json and how an orchestrator update writes it.
 * UpdateOrchestrator goes through KubernetesState, built with only a SettingsLoader and a
 * CliSettings. The update must set stackOrchestrator and keep every other key. A missing file is
 * created with defaults when it is loaded. A file that does not parse makes LoadConfig throw a
 * DockerException naming the path, and an orchestrator update then leaves the file exactly as it
 * was.
 */
using System.IO;
using Docker.Core;
using Docker.WPF;
using Docker.WPF.ClientConfig;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docker.Tests.Daemon
{
    /// <summary>
    /// The client's config.json under DOCKER_CONFIG, which TestEnvironment points at a temporary folder.
    /// </summary>
    public class CliSettingsTests
    {
        private static void UpdateOrchestrator(string orchestrator)
        {
            // The other dependencies are null because only UpdateDockerConfigOrchestrator is
            // called.
            new KubernetesState(new SettingsLoader(), null, null, null, null, new CliSettings()).UpdateDockerConfigOrchestrator(orchestrator);
        }

        [Fact]
        public void OrchestratorIsWrittenAndUnknownKeysAreKept()
        {
            Paths.EnsureParentDirectoryIsCreated(Paths.DockerClientConfigFile);
            // psFormat and proxies stand for keys the program does not model, and they must
            // survive the rewrite.
            File.WriteAllText(Paths.DockerClientConfigFile, @"{""credsStore"":""wincred"",""psFormat"":""table {{.ID}}"",""proxies"":{""default"":{""httpProxy"":""http://p:3128""}}}");

            UpdateOrchestrator("kubernetes");

            var config = JObject.Parse(File.ReadAllText(Paths.DockerClientConfigFile));
            Assert.Equal("kubernetes", (string)config["stackOrchestrator"]);
            Assert.Equal("wincred", (string)config["credsStore"]);
            Assert.Equal("table {{.ID}}", (string)config["psFormat"]);
            Assert.Equal("http://p:3128", (string)config["proxies"]["default"]["httpProxy"]);
        }

        [Fact]
        public void MissingConfigIsCreatedWithDefaults()
        {
            File.Delete(Paths.DockerClientConfigFile);

            var config = new CliSettings().LoadConfig();

            Assert.Equal("swarm", config.StackOrchestrator);
            // DeepEquals compares the JSON structure, so key order and whitespace in the written
            // file do not matter.
            Assert.True(JToken.DeepEquals(JObject.Parse(@"{""credsStore"":"""",""auths"":{},""stackOrchestrator"":""swarm""}"),
                JObject.Parse(File.ReadAllText(Paths.DockerClientConfigFile))));
        }

        [Fact]
        public void UnreadableConfigFailsToLoadAndIsLeftAsItIs()
        {
            Paths.EnsureParentDirectoryIsCreated(Paths.DockerClientConfigFile);
            File.WriteAllText(Paths.DockerClientConfigFile, "{ not json");

            var e = Assert.Throws<DockerException>(() => new CliSettings().LoadConfig());
            Assert.StartsWith($"Could not get file {Paths.DockerClientConfigFile}: ", e.Message);

            // The update must not throw on the unreadable file, and must not overwrite it.
            UpdateOrchestrator("kubernetes");
            Assert.Equal("{ not json", File.ReadAllText(Paths.DockerClientConfigFile));
        }
    }
}
