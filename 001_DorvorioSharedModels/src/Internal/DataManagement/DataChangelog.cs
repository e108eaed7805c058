/*
 * Keeps a per-date history of attribute changes for one referenced piece of content. A
 * DataChangelog is either built fresh, which generates a new ContentId and an empty history, or
 * rebuilt from a DataChangelogDto, which parses the string ids and the enum name back into typed
 * values. History maps each date to an array of ChangelogItem, each holding one attribute's old
 * and new value, and the Add methods append further dates.
 */
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    public class DataChangelog : IContentReference
    {
        public Guid ContentId { get; set; }
        /// <summary>
        /// ContentType is a fixed constant rather than stored state, so every instance reports
        /// DataChangelog.
        /// </summary>
        public string ContentType => "DataChangelog";
        public string ReferenceContentType { get; }
        public Guid ReferenceContentId { get; }
        public DataType ReferenceDataType { get; }
        public string ReferenceContentName { get; }
        public string Source { get; set; }
        public Dictionary<DateTime, ChangelogItem[]> History { get; }

        public DataChangelog(string source, string referenceContentType, Guid referenceContentId, DataType referenceDataType, string referenceContentName)
        {
            Source = source;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;

            ContentId = Guid.NewGuid();
            History = new Dictionary<DateTime, ChangelogItem[]>();
        }

        public DataChangelog(DataChangelogDto dto)
        {
            // Enum.Parse and Guid.Parse throw on names or ids that don't match, so a malformed DTO
            // fails before any property is set.
            var dataType = (DataType)Enum.Parse(typeof(DataType), dto.ReferenceDataType);

            this.ContentId = Guid.Parse(dto.ContentId);
            this.ReferenceContentType = dto.ReferenceContentType;
            this.ReferenceContentId = Guid.Parse(dto.ReferenceContentId);
            this.ReferenceDataType = dataType;
            this.ReferenceContentName = dto.ReferenceContentName;
            this.Source = dto.Source;
            this.History = new Dictionary<DateTime, ChangelogItem[]>();

            foreach (var item in dto.History)
            {
                var convertedChangelogItems = item.Value?
                    .Select(x => new ChangelogItem(x))
                    .ToArray();

                // Dates whose item list is null are skipped, and a date already present keeps its
                // first item array.
                if (convertedChangelogItems == null)
                {
                    continue;
                }

                if (!History.ContainsKey(item.Key))
                {
                    History.Add(item.Key, convertedChangelogItems);
                }
            }
        }

        /// <summary>
        /// Add an ChangelogItem including it's date to the History
        /// </summary>
        public void AddChangelogItem(DateTime date, List<ChangelogItem> items)
        {
            // Dictionary.Add throws ArgumentException if the date is already in History, so each
            // date holds one batch. The list is copied into a new array.
            History.Add(date, items.ToArray());
        }

        /// <summary>
        /// Add a range of ChangelogItems to the History
        /// </summary>
        public void AddChangelogItem(DateTime date, ChangelogItem[] items)
        {
            History.Add(date, items);
        }
    }

    /// <summary>
    /// One attribute change, with the old and new values kept as untyped objects exactly as given.
    /// </summary>
    public class ChangelogItem
    {
        public string AttributeName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }

        public ChangelogItem(string attributeName, object oldValue, object newValue)
        {
            AttributeName = attributeName;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public ChangelogItem(ChangelogItemDto dto)
        {
            AttributeName = dto.AttributeName;
            OldValue = dto.OldValue;
            NewValue = dto.NewValue;
        }
    }
}
