/*
 * Holds a named color map for one data attribute: a dictionary from attribute value names to
 * mapped colors. Adding, replacing and removing all look up keys case-insensitively. The
 * dictionary itself is built with the default case-sensitive comparer, so the methods scan the
 * keys to find an entry whose spelling differs only in case.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.Colors
{
    public class ColorMapping : IContentModel
    {
        public string ContentType => "ColorMap";
        public Guid ContentId { get; }
        public string Name { get; set; }
        public string DataType { get; }
        public string DataAttributeName { get; }
        public Dictionary<string, IMappedColor> MappedValues { get; set; }

        /// <summary>
        /// Leaves ContentId empty and MappedValues null; MappedValues must be assigned before
        /// AddUpdateMapping or RemoveMapping is called.
        /// </summary>
        public ColorMapping()
        {}

        public ColorMapping(Guid contentId, string name, string dataType, string dataAttributeName) {
            ContentId = contentId;
            Name = name;
            DataAttributeName = dataAttributeName;
            DataType = dataType;
            MappedValues = new Dictionary<string, IMappedColor>();
        }
        public ColorMapping(Guid contentId, string dataType, string dataAttributeName) : this(contentId, "", dataType, dataAttributeName)
        { }

        public void AddUpdateMapping(string attributeValueName, IMappedColor mappedColor)
        {
            if (MappedValues.Keys.Contains(attributeValueName, StringComparer.OrdinalIgnoreCase))
            {
                // Replaces the value under the stored key and keeps its spelling: with "Sand"
                // stored, passing "SAND" updates the "Sand" entry rather than adding a second one.
                MappedValues[MappedValues.Keys.First(k => string.Equals(k, attributeValueName, StringComparison.OrdinalIgnoreCase))] = mappedColor;
            }
            else
            {
                MappedValues.Add(attributeValueName, mappedColor);
            }
        }

        public void RemoveMapping(string attributeValueName)
        {
            if (MappedValues.Keys.Contains(attributeValueName, StringComparer.OrdinalIgnoreCase))
            {
                // Removes nothing when no key matches in any letter case.
                MappedValues.Remove(MappedValues.Keys.First(k => string.Equals(k, attributeValueName, StringComparison.OrdinalIgnoreCase)));
            }
        }
    }
}
