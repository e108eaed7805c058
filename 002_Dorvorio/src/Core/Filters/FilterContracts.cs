using System;
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Core.Filters
{
    /// <summary>The kind of value a filter takes.</summary>
    public enum FilterType
    {
        Boolean,
        List,
        Range,
        Spatial,
        Standard,
        Custom
    }

    /// <summary>Which generation of filters a filter belongs to.</summary>
    public enum FilterVersion
    {
        Init,
        Legacy,
        OldAdvanced,
        NewCustom
    }

    /// <summary>A named group filters are shown under.</summary>
    public class FilterGroup : IEquatable<FilterGroup>
    {
        public Guid ContentId { get; }
        public string Name { get; }

        public FilterGroup(Guid contentId, string name)
        {
            ContentId = contentId;
            Name = name;
        }

        public bool Equals(FilterGroup other) => other != null && ContentId.Equals(other.ContentId);

        public override bool Equals(object obj) => obj is FilterGroup other && Equals(other);

        public override int GetHashCode() => ContentId.GetHashCode();

        public override string ToString() => Name;
    }

    /// <summary>What every filter definition has: its id, names, data type and group.</summary>
    public interface IFilterBase
    {
        FilterVersion Version { get; }
        Guid ContentId { get; }
        string Name { get; }
        string Description { get; }
        DataType DataType { get; }
        List<string> ContentTypes { get; }
        /// <summary>Guid.Empty when the filter is in no group.</summary>
        Guid FilterGroupId { get; }
    }

    /// <summary>A saved filter state.</summary>
    public interface IFilterSetting
    {
        bool IsActive { get; }
    }

    /// <summary>A filter on the loaded map objects of a data type.</summary>
    public interface IFilterModel
    {
        FilterType Type { get; }
        FilterVersion Version { get; }
        Guid ContentId { get; }
        string Name { get; }
        string Description { get; }
        DataType DataType { get; }
        FilterGroup FilterGroup { get; }
        bool HasGroup { get; }
        BoolWatchable IsActive { get; }
        BoolWatchable IsLoading { get; }
        BoolWatchable CanReset { get; }
        BoolWatchable IsDefault { get; }
        Action OnValueChanged { get; set; }
        Action OnDeleting { get; set; }
        void RefreshActive();
        void SetActive(bool isActive);
        void ResetFilter();
        void Delete();
    }

    /// <summary>An advanced filter as its panel uses it.</summary>
    public interface IAdvancedFilter : IFilterModel
    {
        /// <summary>Text describing what the filter does.</summary>
        string FilterInfo { get; }
        void MakeActive();
        void ResetFilter();
        void RunFilter();
    }

    /// <summary>Keys of a legacy filter's settings.</summary>
    public static class FilterSettingKeys
    {
        public const string TRUE_LABEL = "TrueLabel";
        public const string FALSE_LABEL = "FalseLabel";
    }
}
