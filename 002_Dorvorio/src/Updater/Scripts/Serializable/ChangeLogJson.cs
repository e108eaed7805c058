/*
 * Serialized form of the changelog, with the version and the dates as text. Newtonsoft reads it
 * through the JsonConstructor overload; the ChangeLog overload converts a log for writing, listing
 * history newest version first.
 */
using System;
using System.Linq;
using Dorvorio.Updater.Scripts.Core;
using Newtonsoft.Json;

namespace Dorvorio.Updater.Scripts.Serializable
{
    public class ChangeLogJson
    {
        public string CurrentVersion;
        public string InstallerUrl;
        public ChangeLogItemJson[] History;

        [JsonConstructor]
        public ChangeLogJson(string currentVersion, string installerUrl, ChangeLogItemJson[] history)
        {
            CurrentVersion = currentVersion;
            InstallerUrl = installerUrl;
            History = history;
        }

        public ChangeLogJson(ChangeLog log)
        {
            // The current version is the log's highest version, not its last entry.
            CurrentVersion = log.CurrentVersion.ToString();
            History = log.History.OrderByDescending((x) => x.Version).Select((x) => new ChangeLogItemJson(x.Version.ToString(), x.Comment, x.Date.ToShortDateString())).ToArray();
        }
    }
}
