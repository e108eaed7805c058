/*
 * Models release history as ChangeLogItem entries with a version, a date and a comment, built
 * either directly or from their JSON counterparts. The current version and date are each the
 * maximum over the history. ToString formats the newest entries for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Updater.Scripts.Serializable;
using UnityEngine;

namespace Dorvorio.Updater.Scripts.Core
{
    public class ChangeLog
    {
        public List<ChangeLogItem> History { get; set; }
        public Version CurrentVersion => History.Max(x => x.Version);
        public DateTime CurrentVersionDate => History.Max(x => x.Date);

        public ChangeLog(List<ChangeLogItem> history)
        {
            History = history;
        }

        public ChangeLog(ChangeLogJson logJson)
        {
            // Entries loaded from JSON are sorted by ascending version.
            History = logJson.History.Select((x) => new ChangeLogItem(x)).OrderBy((x) => x.Version).ToList();
        }

        public void UpdateVersion(ChangeLogItem newItem)
        {
            // Only versions above the current maximum are accepted: 1.3 after 1.2 is appended,
            // while a second 1.2 is logged and ignored. Appending keeps the history in ascending
            // order.
            if (newItem.Version <= CurrentVersion)
            {
                Debug.LogError($"The version you are trying to add ({newItem.Version}) are lower or equal to Current Version ({CurrentVersion})");
                return;
            }

            History.Add(newItem);
        }

        public override string ToString()
        {
            var sortedHistory = History.OrderBy(x => x.Version);
            // Sorts ascending, reverses and keeps five entries, so with versions 1.0 to 1.7 the
            // text lists 1.7 down to 1.3.
            var shortenedHistory = sortedHistory.Reverse().Take(5);
            var rtnString = "";
            foreach(var item in shortenedHistory.ToArray())
            {
                string dateStr = "Date missing.";
                // A MinValue date marks a date that could not be parsed and is shown as missing.
                if (!item.Date.Equals(DateTime.MinValue))
                {
                    dateStr = item.Date.ToShortDateString();
                }
                rtnString += $"[{item.Version}] - Release date: {dateStr}\n{item.Comment}\n\n";
            }

            rtnString += "\nFor entries further back in time, visit downloads.example/download";

            return rtnString;
        }
    }

    public class ChangeLogItem
    {
        public Version Version { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }

        public ChangeLogItem(string version, string comment, string date)
        {
            // Version.Parse throws on a malformed version, whereas a date that fails to parse just
            // leaves Date at MinValue.
            Version = Version.Parse(version);
            Date = DateTime.MinValue;
            if (DateTime.TryParse(date, out var dateTime))
            {
                Date = dateTime;
            }

            Comment = comment;
        }

        public ChangeLogItem(ChangeLogItemJson itemJson)
        {
            Version = Version.Parse(itemJson.version);
            Date = DateTime.MinValue;
            if (DateTime.TryParse(itemJson.date, out var dateTime))
            {
                Date = dateTime;
            }

            Comment = itemJson.comments;
        }
    }
}
