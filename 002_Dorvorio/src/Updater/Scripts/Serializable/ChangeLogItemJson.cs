using System;
using Dorvorio.Updater.Scripts.Core;
using Newtonsoft.Json;

namespace Dorvorio.Updater.Scripts.Serializable
{
    /// <summary>
    ///     The Json class to serialize a ChangeLogItem or deserialize it from json
    /// </summary>
    public class ChangeLogItemJson
    {
// ReSharper disable InconsistentNaming
        public string version;
        public string comments;
        public string date;
// ReSharper restore InconsistentNaming

        /// <summary>
        ///     This constructor is only needed to deserialize
        /// </summary>
        /// <param name="version"></param>
        /// <param name="comments"></param>
        /// <param name="date"></param>
        [JsonConstructor]
        public ChangeLogItemJson(string version, string comments, string date)
        {
            // Parameter names match the field names so that Json.NET can map the JSON properties
            // to the constructor arguments.
            this.version = version;
            this.comments = comments;
            this.date = date;
        }

        /// <summary>
        ///     This constructor is to serialize the ChangeLogItem
        /// </summary>
        /// <param name="item"></param>
        public ChangeLogItemJson(ChangeLogItem item)
        {
            version = item.Version.ToString();
            comments = item.Comment;
            // ToShortDateString follows the current culture, so the stored date text depends on
            // the machine's settings.
            date = item.Date.ToShortDateString();
        }
    }
}
