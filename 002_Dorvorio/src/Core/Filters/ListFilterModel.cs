using System;
using System.Linq;
using Dorvorio.Pres.Content;

namespace Dorvorio.Core.Filters
{
    /// <summary>
    /// A filter whose value is one of a list of options; the empty value shows everything.
    /// </summary>
    public class ListFilterModel : FilterModel<string[], string>
    {
        public override FilterType Type => FilterType.List;

        protected override DataTypeContent Content { get; set; }

        /// <summary>The initial value is the saved setting for this filter id, or the empty value.</summary>
        public ListFilterModel(LegacyFilter filter, string[] options, CloudFilterHandler<string> filterHandler, DataTypeContent content)
            : base(options, string.Empty, GetInitial(filter.ContentId, content.Filters), filter, filterHandler)
        {
            IsInitialized.Value = true;
            Init(content);
        }

        private static string GetInitial(Guid id, FilterCollection filters)
        {
            var settings = filters.InitialState.ListSettings;
            return settings != null && settings.TryGetValue(id, out var setting) ? setting.Value ?? string.Empty : string.Empty;
        }

        protected override bool IsDefaultOrOffValue(string value) => string.IsNullOrEmpty(value);
    }
}
