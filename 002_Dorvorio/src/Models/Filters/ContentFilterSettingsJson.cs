/*
 * JSON form of content filter settings, storing each of the three dictionaries as two parallel
 * arrays: Guid strings and filter JSON. Dictionary Keys and Values enumerate in matching order, so
 * index i of an id array belongs to index i of its filter array. ToNiceObject walks the id arrays
 * by index to rebuild the dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;

namespace Dorvorio.Models.Filters
{
    public class ContentFilterSettingsJson : ISerializable<ContentFilterSettings>
    {
        public bool IsActive;

        public string[] BooleanFilterIds;
        public BooleanFilterSettingJson[] BooleanFilters;

        public string[] ListFilterIds;
        public ListFilterSettingJson[] ListFilters;

        public string[] AdvanceFilterIds;
        public AdvanceFilterSettingJson[] AdvanceFilters;

        public ContentFilterSettingsJson(ContentFilterSettings? source)
        {
            // With no source, every array stays null and IsActive stays false, which ToNiceObject
            // turns into empty dictionaries.
            if (source == null) return;
            IsActive = source.Value.IsActive;

            // A null dictionary leaves both of its arrays null.
            BooleanFilterIds = source.Value.BooleanSettings?.Keys.Select(id => id.ToString()).ToArray();
            BooleanFilters = source.Value.BooleanSettings?.Values.Select(f => new BooleanFilterSettingJson(f)).ToArray();

            ListFilterIds = source.Value.ListSettings?.Keys.Select(id => id.ToString()).ToArray();
            ListFilters = source.Value.ListSettings?.Values.Select(f => new ListFilterSettingJson(f)).ToArray();

            AdvanceFilterIds = source.Value.AdvanceFilterSettings?.Keys.Select(id => id.ToString()).ToArray();
            AdvanceFilters = source.Value.AdvanceFilterSettings?.Values.Select(f => new AdvanceFilterSettingJson(f))
                .ToArray();
        }

        public ContentFilterSettings ToNiceObject()
        {
            var booleanSettings = new Dictionary<Guid, BooleanFilterSetting>();
            if (BooleanFilterIds != null && BooleanFilters.Any())
            {
                for (var i = 0; i < BooleanFilterIds.Length; i++)
                {
                    // new Guid throws FormatException on a malformed id string, and Add throws
                    // ArgumentException on a repeated id.
                    booleanSettings.Add(new Guid(BooleanFilterIds[i]), BooleanFilters[i].ToNiceObject());
                }
            }

            var listSettings = new Dictionary<Guid, ListFilterSetting>();
            if (ListFilterIds != null && ListFilterIds.Any())
            {
                for (var i = 0; i < ListFilterIds.Length; i++)
                {
                    // Runs only for a non-empty id array, and the filter array must be at least as
                    // long; for example, three ids need three ListFilters entries.
                    listSettings.Add(new Guid(ListFilterIds[i]), ListFilters[i].ToNiceObject());
                }
            }

            var advanceSettings = new Dictionary<Guid, AdvanceFilterSetting>();
            if (AdvanceFilterIds != null && AdvanceFilterIds.Any())
            {
                for (var i = 0; i < AdvanceFilterIds.Length; i++)
                {
                    advanceSettings.Add(new Guid(AdvanceFilterIds[i]), AdvanceFilters[i].ToNiceObject());
                }
            }

            return new ContentFilterSettings()
            {
                IsActive = IsActive,
                BooleanSettings = booleanSettings,
                ListSettings = listSettings,
                AdvanceFilterSettings = advanceSettings
            };
        }
    }
}
