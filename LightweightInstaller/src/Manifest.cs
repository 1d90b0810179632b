/*
 * Parses installationmanifest.json into a Manifest: version and displayVersion are required, the
 * channel fields default to empty, and each prerequisite and action object becomes a typed
 * instance chosen by its "type" value, kept in the order of the JSON arrays. An unknown type
 * throws InvalidDataException, so one bad entry fails the whole parse. UninstallWorkflow reads
 * this file back from the install folder and undoes Actions from last to first.
 */
using System.Collections.Generic;
using System.IO;
using Windows.Data.Json;

namespace LightweightInstaller
{
    /// <summary>
    /// The package's installationmanifest.json: version, displayVersion, channel, channelUrl, and
    /// arrays "prerequisites" and "actions" of objects chosen by their "type".
    /// </summary>
    class Manifest
    {
        public string Version { get; private set; }
        public string DisplayVersion { get; private set; }
        public string Channel { get; private set; }
        public string ChannelUrl { get; private set; }
        public List<IPrerequisite> PreRequisites { get; } = new List<IPrerequisite>();
        public List<IStep> Actions { get; } = new List<IStep>();

        public static Manifest FromJson(string json)
        {
            var jobj = JsonObject.Parse(json);
            // GetNamedString without a default throws when the key is missing, so a manifest
            // lacking version or displayVersion cannot be loaded.
            var manifest = new Manifest
            {
                Version = jobj.GetNamedString("version"),
                DisplayVersion = jobj.GetNamedString("displayVersion"),
                Channel = jobj.GetNamedString("channel", ""),
                ChannelUrl = jobj.GetNamedString("channelUrl", "")
            };
            // A missing array counts as empty; an entry that is not an object throws from
            // GetObject.
            foreach (var item in jobj.GetNamedArray("prerequisites", new JsonArray()))
            {
                var prerequisite = item.GetObject();
                switch (prerequisite.GetNamedString("type"))
                {
                    case "osversion":
                        manifest.PreRequisites.Add(OsVersionPreRequisite.FromJson(prerequisite));
                        break;
                    // Only "osversion" is known; a missing "type" throws from GetNamedString
                    // before this switch is reached.
                    default:
                        throw new InvalidDataException("Unknown prerequisite type: " + prerequisite.GetNamedString("type"));
                }
            }
            foreach (var item in jobj.GetNamedArray("actions", new JsonArray()))
            {
                var action = item.GetObject();
                switch (action.GetNamedString("type"))
                {
                    case "autostart":
                        manifest.Actions.Add(AutoStartAction.FromJson(action));
                        break;
                    default:
                        throw new InvalidDataException("Unknown action type: " + action.GetNamedString("type"));
                }
            }
            return manifest;
        }
    }
}
