/*
 * Holds snapshot records of filter state grouped by data type. FilterSettings maps each DataType
 * to a ContentFilterSettings, which keeps per-filter boolean, list and advanced settings keyed by
 * Guid. Each setting is an immutable FilterSetting carrying its own on/off flag, a value, and
 * whether that value differs from the default; the concrete types fill these from their matching
 * filter models. ShortSummary walks this tree to produce a user-facing count of the filters that
 * are switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Content;
using Sentry;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Core.Filters
{
    public struct FilterSettings
    {
        public Dictionary<DataType, ContentFilterSettings> Settings;

        /// <summary>
        /// Null-safe: false when the dictionary is null or empty, or when every content entry
        /// reports no settings.
        /// </summary>
        public bool HasSettings => Settings?.Any() == true && Settings.Values.Any(s => s.HasSettings);

        /// <summary>
        /// Counts non-default settings in active content entries only; inactive entries are skipped
        /// even if their settings differ from the default. Example: one active entry with 2
        /// non-default boolean settings and 1 non-default list setting gives "3 filters are on"; a
        /// count of 1 gives "1 filter is on", and 0 gives "All filters are off".
        /// </summary>
        public static string ShortSummary(FilterSettings settings)
        {
            int GetNonDefaultCount()
            {
                if (settings.Settings == null) return 0;

                int count = 0;

                foreach (ContentFilterSettings contentFilterSettings in settings.Settings.Values)
                {
                    if (contentFilterSettings.IsActive)
                    {
                        // Each dictionary may be null; the ?? 0 lets a missing dictionary add
                        // nothing to the count.
                        count += contentFilterSettings.BooleanSettings?.Count(o => o.Value.IsNonDefault) ?? 0;
                        count += contentFilterSettings.ListSettings?.Count(q => q.Value.IsNonDefault) ?? 0;
                        count += contentFilterSettings.AdvanceFilterSettings?.Count(r => r.Value.IsNonDefault) ?? 0;
                    }
                }

                return count;
            }

            int nonDefaultCount = GetNonDefaultCount();
            string onFilter = nonDefaultCount > 1 ? "filters are" : "filter is";

            return (nonDefaultCount == 0) ? "All filters are off" : $"{nonDefaultCount} {onFilter} on";
        }
    }

    public struct ContentFilterSettings : IFilterSetting
    {
        public Guid ContentId { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// True when at least one of the three dictionaries reports entries through HasAny; null
        /// dictionaries count as empty.
        /// </summary>
        public bool HasSettings
        {
            get
            {
                return BooleanSettings?.HasAny() == true
                       || ListSettings?.HasAny() == true
                       || AdvanceFilterSettings?.HasAny() == true;
            }
        }
        public Dictionary<Guid, BooleanFilterSetting> BooleanSettings { get; set; }
        public Dictionary<Guid, ListFilterSetting> ListSettings { get; set; }
        public Dictionary<Guid, AdvanceFilterSetting> AdvanceFilterSettings { get; set; }
    }

    /// <summary>
    /// Immutable base: all three values are fixed by the constructor, so a changed setting needs a
    /// new instance.
    /// </summary>
    public abstract class FilterSetting<TValue> : IFilterSetting
    {
        public bool IsActive { get; }
        public bool IsNonDefault { get; }
        public TValue Value { get; }

        protected FilterSetting(bool isActive, TValue value, bool isNonDefault)
        {
            IsActive = isActive;
            IsNonDefault = isNonDefault;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Value}, IsActive: {IsActive}, IsNonDefault: {IsNonDefault}";
        }
    }
    public class BooleanFilterSetting : FilterSetting<BooleanToggle>
    {
        public BooleanFilterSetting(BooleanFilterModel model)
        : this(model.IsActiveSelf, model.CurrentValue) { }

        /// <summary>
        /// The stored value is passed through Fixed(), and the setting counts as non-default
        /// whenever the toggle's HasEqualValues is false.
        /// </summary>
        public BooleanFilterSetting(bool isActive, BooleanToggle value)
        : base(isActive, value.Fixed(), !value.HasEqualValues) { }
    }

    public class ListFilterSetting : FilterSetting<string>
    {
        /// <summary>
        /// Takes the model's own switch (IsActiveSelf) rather than its combined active state, and
        /// marks the setting non-default when the model is not at its default.
        /// </summary>
        public ListFilterSetting(ListFilterModel model)
        : this(model.IsActiveSelf, model.CurrentValue, !model.IsDefault) { }

        public ListFilterSetting(bool isActive, string value, bool isNonDefault)
        : base(isActive, value, isNonDefault) { }
    }

    public class AdvanceFilterSetting : FilterSetting<bool>
    {
        /// <summary>
        /// Uses the model's combined IsActive state rather than IsActiveSelf, and the value doubles
        /// as the non-default flag: true counts as non-default, matching FilterModelCustom, where
        /// false is the off value.
        /// </summary>
        public AdvanceFilterSetting(FilterModelCustom model)
        : base(model.IsActive, model.CurrentValue, model.CurrentValue) { }

        public AdvanceFilterSetting(bool isActive, bool value, bool isNonDefault)
        : base(isActive, value, value) { }
    }
}
