/*
 * The constructor fills both arrays from one dictionary, and ToNiceObject zips them back into a
 * new Dictionary by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.Filters
{
    /// <summary>
    /// JSON form of FilterSettings: data type names and their content filter settings in two
    /// parallel arrays.
    /// </summary>
    public class FilterSettingsJson : ISerializable<FilterSettings>
    {
        public string[] DataTypes;
        public ContentFilterSettingsJson[] ContentSettings;

        public FilterSettingsJson()
        {
        }

        public FilterSettingsJson(FilterSettings source)
        {
            // Source itself must not be null. A null Settings leaves both arrays null, and they
            // read back as an empty dictionary.
            if (source.Settings == null) return;
            DataTypes = source.Settings.Keys.Select(d => d.ToString()).ToArray();
            // Pairing names with settings relies on Keys and Values enumerating in the same order,
            // which holds for one unchanged Dictionary.
            ContentSettings = source.Settings.Values.Select(s => new ContentFilterSettingsJson(s)).ToArray();
        }

        /// <summary>Data type names that no longer exist are skipped.</summary>
        public FilterSettings ToNiceObject()
        {
            var settings = new Dictionary<DataType, ContentFilterSettings>();
            if (DataTypes != null && ContentSettings != null)
            {
                // The loop stops at the shorter array, so 3 names and 2 settings read only the
                // first two pairs. Null entries are skipped, and a repeated name keeps the later
                // pair.
                for (var i = 0; i < DataTypes.Length && i < ContentSettings.Length; i++)
                {
                    if (Enum.TryParse(DataTypes[i], out DataType dataType) && ContentSettings[i] != null)
                        settings[dataType] = ContentSettings[i].ToNiceObject();
                }
            }

            return new FilterSettings { Settings = settings };
        }
    }
}
