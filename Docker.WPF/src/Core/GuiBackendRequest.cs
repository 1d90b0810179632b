/*
 * The JSON shape of one request read from the GUI API pipe. Json.NET maps each lower-camel key to
 * its property. Keys absent from the message leave string properties null and flags false, so a
 * handler must check the fields its Command uses.
 */
using Newtonsoft.Json;

namespace Docker.Core
{
    /// <summary>
    /// One request read from the GUI API pipe.
    /// </summary>
    public class GuiBackendRequest
    {
        [JsonProperty("command")]
        public string Command { get; set; }
        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("setState")]
        public string SetState { get; set; }
        [JsonProperty("getState")]
        public string GetState { get; set; }
        [JsonProperty("archive")]
        public string Archive { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("enable")]
        public bool Enable { get; set; }
        [JsonProperty("disable")]
        public bool Disable { get; set; }
        [JsonProperty("reset")]
        public bool Reset { get; set; }
    }
}
