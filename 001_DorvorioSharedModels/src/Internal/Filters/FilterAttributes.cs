/*
 * Holds filter definitions for a content item: a response wrapper carrying an array of
 * FilterAttributes along with success, error and authorization flags, and each FilterAttributes
 * lists named FilterAttribute conditions that may carry a Range.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.Internal.Filters
{
    public class GetFilterAttributesForContentModel
    {
        public FilterAttributes[] result { get; set; }
        public object targetUrl { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
        public bool __abp { get; set; }
    }

    public class FilterAttributes : IContentModel
    {
        /// <summary>
        /// Getter-only and constant, so every instance reports the same content type and
        /// deserialization has nothing to set here.
        /// </summary>
        public string ContentType
        {
            get => "FilterAttributes";
        }
        public System.Guid ContentId { get; set; }

        public string FilterContentType { get; set; }

        public string FilterDataType { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public List<FilterAttribute> Attributes = new List<FilterAttribute>();
    }

    public class FilterAttribute
    {
        public string Name;
        public string ValueType;
        public string Operation;
        public object Value;
        /// <summary>
        /// Stays null unless a range is passed to the constructor.
        /// </summary>
        public Range? Range;
        public FilterAttribute(string name, string valueType, string operation, object value, Range? range = null)
        {
            this.Name = name;
            this.ValueType = valueType;
            this.Operation = operation;
            this.Value = value;
            this.Range = range;
        }
    }
    public class Range
    {
        public object? Min;
        public object? Max;

        public Range(object? min = null, object? max = null)
        {
            Min = min;
            Max = max;
        }
    }
}
