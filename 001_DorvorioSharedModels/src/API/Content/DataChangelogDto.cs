/*
 * Read-only history of changes to one content item. DataChangelogDto identifies the content and
 * the item it refers to, and History maps each timestamp to the ChangelogItemDto entries recorded
 * then. Each entry holds one attribute's old and new value. Everything is set by the constructors
 * except Source, which stays settable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class DataChangelogDto
    {
        public string ContentId { get; }
        public string ContentType { get; }
        public string ReferenceContentType { get; }
        public string ReferenceContentId { get; }
        public string ReferenceDataType { get; }  
        public string ReferenceContentName { get; } 
        public string Source { get; set; }  
        /// <summary>
        /// The caller's dictionary is stored as given and shared, not copied; a null history is
        /// accepted.
        /// </summary>
        public Dictionary<DateTime, ChangelogItemDto[]> History { get; } 
        
        public DataChangelogDto(string contentId, string contentType, string referenceContentType, string referenceContentId, string referenceDataType, string referenceContentName, string source, Dictionary<DateTime, ChangelogItemDto[]> history)
        {
            ContentId = contentId;
            ContentType = contentType;
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
            Source = source;
            History = history;
        }
    }

    /// <summary>
    /// One attribute change. Old and new values are untyped, so any attribute type can be recorded.
    /// </summary>
    public class ChangelogItemDto
    {
        public string AttributeName { get; }
        public object OldValue { get; }
        public object NewValue { get;  }

        public ChangelogItemDto(string attributeName, object oldValue, object newValue)
        {
            AttributeName = attributeName;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
