using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using RenderSettings = Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer.RenderSettings;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Attributes
{
    partial class AttributeTableTabData
    {
        /// <summary>
        /// Rebuilds the joint attribute list after content types were added or removed and matches
        /// the column settings to it; new columns get a fitted width when attributes were added.
        /// </summary>
        private void RefreshJointAttributesDependencies(bool attributesAdded)
        {
            // GetAllJointAttributesSorted fills the count cache, which must be empty when it runs.
            _attributeCountCache.Clear();
            JointSortedAttributes = GetAllJointAttributesSorted().ToArray();
            _attributeCountCache.Clear();

            MatchColumnSettingsToData(attributesAdded);
            HasDirtiedData = true;
        }

        /// <summary>
        /// The cell of a row for an attribute: the map object itself for "Name" (it drives the row
        /// highlight), else the value as text; an attribute the row lacks gives an empty cell.
        /// </summary>
        private static ILabelPair GetCellData(KeyValuePair<IMapObjectIdentifier, Dictionary<string, object>> row, string attribute)
        {
            if (attribute == "Name")
            {
                return new MapObjectLabelPair(ToIdentifier(row.Key));
            }

            if (row.Value == null || !row.Value.TryGetValue(attribute, out var value) || value == null)
            {
                return new SingleLabel(string.Empty);
            }

            return new SingleLabel(value switch
            {
                float f => f.FormatValue(),
                double d => d.FormatValue(),
                _ => value.ToString()
            });
        }

        private static MapObjectIdentifier ToIdentifier(IMapObjectIdentifier id)
        {
            return id switch
            {
                MapObjectIdentifier identifier => identifier,
                MapObject mapObject => new MapObjectIdentifier(mapObject),
                _ => new MapObjectIdentifier(id.NameRef, id.ContentId, id.ContentType, id.DataType)
            };
        }

        /// <summary>
        /// One visible column per joint attribute, in the joint order, with fitted widths.
        /// </summary>
        private void ResetToDefaultColumnSettings()
        {
            RenderSettings.SetColumns("AttributeTableTabData.ResetToDefaultColumnSettings", GenerateColumnSettings().ToArray());
            AutoSetColumnWidths();
        }

        /// <summary>
        /// Keeps the column settings of attributes still present, in their order, and adds the new
        /// attributes after them (fitted when fitNewColumns). Does nothing before columns exist.
        /// </summary>
        private void MatchColumnSettingsToData(bool fitNewColumns = true)
        {
            if (RenderSettings.OrderedColumns == null)
            {
                return;
            }

            _columnSettingsCache.Clear();
            _columnSettingsCache.AddRange(RenderSettings.OrderedColumns.Where(c => JointSortedAttributes.Contains(c.Label)));

            foreach (var newColumn in GenerateColumnSettings())
            {
                if (_columnSettingsCache.Any(c => c.Label == newColumn.Label)) continue;

                if (fitNewColumns) AutoSetColumnWidths(newColumn);
                _columnSettingsCache.Add(newColumn);
            }

            RenderSettings.SetColumns("AttributeTableTabData.MatchColumnSettingsToData", _columnSettingsCache.ToArray());
            _columnSettingsCache.Clear();
        }

        /// <summary>
        /// Applies stored tab settings: column order, visibility and width, and the sort column
        /// and direction. Columns are then matched to the attributes present now.
        /// </summary>
        private void ApplySettings(AttributeTableSettings.TabSettings settings)
        {
            if (settings.Columns != null)
            {
                RenderSettings.SetColumns("AttributeTableTabData.ApplySettings", settings.Columns
                    .Select(c => new RenderSettings.ColumnSettings(c.Attribute, c.IsVisible, c.Width))
                    .ToArray());
            }

            if (!string.IsNullOrEmpty(settings.SortedByAttribute))
            {
                RenderSettings.SortByColumn = settings.SortedByAttribute;
                RenderSettings.SortByColumnDirection = settings.SortDirection;
            }

            TryResetToDefaultColumnSettings();
            MatchColumnSettingsToData();
            HasDirtiedData = true;
        }
    }
}
