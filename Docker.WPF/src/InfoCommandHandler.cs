/*
 * Answers the GUI API info command with the app's build details: git commit, informational
 * version, build number, version pack commit and edition. The handler registers for that command
 * and replies with a completed task holding an InfoCommandResponse. The JsonProperty names on that
 * response set the camel-case keys of the serialized reply.
 */
using System;
using Docker.Core;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Docker.WPF
{
    public class InfoCommandHandler : IGuiApiServerRequestHandler
    {
        private readonly IGuiApiServer _guiApiServer;
        private readonly Git _git;
        private readonly IVersion _version;
        private readonly ComponentVersions _componentVersions;

        public InfoCommandHandler(IGuiApiServer guiApiServer, Git git, IVersion version, ComponentVersions componentVersions)
        {
            _guiApiServer = guiApiServer;
            _git = git;
            _version = version;
            _componentVersions = componentVersions;
        }

        public void RegisterHandlers()
        {
            _guiApiServer.Register("info", this);
        }

        public Task<object> ProcessBackendRequest(GuiBackendRequest request)
        {
            switch (request.Command)
            {
                case "info":
                    return ProcessInfoRequest(request);
                default:
                    // Other commands throw synchronously instead of returning a faulted task.
                    throw new Exception("Unhandled command: " + request.Command);
            }
        }

        private Task<object> ProcessInfoRequest(GuiBackendRequest request)
        {
            // Each request reads the values anew. The build number is converted to a string so
            // that every field of the reply is a string.
            var response = new InfoCommandResponse
            {
                GitCommit = _git.Sha1(),
                AppVersion = _version.Informational,
                BuildNumber = _version.BuildNumber.ToString(),
                VersionPackGitCommit = _git.VersionPackHash(),
                Edition = _componentVersions.Edition,
            };
            return Task.FromResult((object)response);
        }
    }

    public class InfoCommandResponse
    {
        [JsonProperty("gitCommit")]
        public string GitCommit;
        [JsonProperty("appVersion")]
        public string AppVersion;
        [JsonProperty("buildNumber")]
        public string BuildNumber;
        [JsonProperty("versionPackGitCommit")]
        public string VersionPackGitCommit;
        [JsonProperty("edition")]
        public string Edition;
    }
}
