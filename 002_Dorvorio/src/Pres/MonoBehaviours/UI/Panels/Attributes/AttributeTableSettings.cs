/*
 * Holds the attribute table's per-tab state and converts it to and from a string-based DTO form.
 * The state covers which data type's tab is active and, for each tab, its map objects, column
 * layout, sort column and direction. AttributeTableSettingsDto and its nested TabSettingsDto store
 * enums as strings and map object identifiers as MapObjectIdentifierDto. Their ToObject methods
 * turn each tab back first and then rebuild the whole table. On the way back, tabs that share a
 * data type are merged into one, and an active tab type that does not parse falls back to the
 * first tab's type.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Models.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System.Linq;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Attributes;

/// <summary>
/// The active tab is recorded as a DataType rather than an index, and ToObject's fallback fills it
/// from a tab's DataType.
/// </summary>
public class AttributeTableSettings
{
    public DataType ActiveTabDataType;

    public TabSettings[] Tabs;

    public AttributeTableSettings(DataType activeTabDataType, TabSettings[] tabs)
    {
        ActiveTabDataType = activeTabDataType;
        Tabs = tabs;
    }

    public class TabSettings
    {
        public DataType DataType;

        public MapObjectIdentifier[] MapObjects;

        public AttributeColumnSettings[] Columns;

        public string SortedByAttribute;

        public ColumnSortDirection SortDirection;

        public TabSettings(
            DataType dataType,
            MapObjectIdentifier[] mapObjects,
            AttributeColumnSettings[] columns,
            string sortedByAttribute,
            ColumnSortDirection sortDirection)
        {
            DataType = dataType;
            MapObjects = mapObjects;
            Columns = columns;
            SortedByAttribute = sortedByAttribute;
            SortDirection = sortDirection;
        }

        /// <summary>
        /// A tab's settings taken from a table's render settings: its columns, sort column and
        /// sort direction.
        /// </summary>
        public TabSettings(DataType dataType, MapObjectIdentifier[] mapObjects, RenderSettings renderSettings)
            : this(
                dataType,
                mapObjects,
                renderSettings?.OrderedColumns?
                    .Select(c => new AttributeColumnSettings(c.Label, c.IsVisible, c.Width))
                    .ToArray(),
                renderSettings?.SortByColumn,
                renderSettings?.SortByColumnDirection ?? ColumnSortDirection.Down)
        {
        }

        /// <summary>
        /// One column's layout; when built from render settings, Attribute takes the column's
        /// Label, and IsVisible and Width are copied as they are.
        /// </summary>
        public class AttributeColumnSettings
        {
            public string Attribute;

            public bool IsVisible;

            public float Width;

            public AttributeColumnSettings(string attribute, bool isVisible, float width)
            {
                Attribute = attribute;
                IsVisible = isVisible;
                Width = width;
            }
        }
    }
}


public class AttributeTableSettingsDto
{
    public string ActiveTabDataType;

    public TabSettingsDto[] Tabs;

    public AttributeTableSettingsDto(AttributeTableSettings settings)
    {
        if (settings == null)
            return;

        // Enums are stored as their ToString form, and ToObject parses these strings back with the
        // enum helpers.
        ActiveTabDataType = settings.ActiveTabDataType.ToString();

        Tabs = settings.Tabs?.Select(t => new TabSettingsDto(t))
            .ToArray();
    }

    public AttributeTableSettings ToObject()
    {
        AttributeTableSettings.TabSettings[]? tabSettings = Tabs?
            .Select(t => t.ToObject())
            .ToArray();

        // A distinct count below the tab count means some data type has two or more tabs. For
        // example, types [A, B, A] give 2 distinct types against 3 tabs, so the merge runs.
        if (tabSettings is not null && tabSettings.Select(t => t.DataType).Distinct().Count() < tabSettings.Length)
        {
            DataType[] dataTypes = tabSettings.Select(t => t.DataType)
                .Distinct()
                .ToArray();

            AttributeTableSettings.TabSettings[] newTabSettings = new AttributeTableSettings.TabSettings[dataTypes.Length];
            for (int i = 0; i < dataTypes.Length; i++)
            {
                DataType dataType = dataTypes[i];

                // The map objects of every tab with this type are concatenated, so in the example
                // the merged A tab holds the objects of both A tabs.
                MapObjectIdentifier[] mapObjects = tabSettings
                    .Where(t => t.DataType == dataType)
                    .SelectMany(t => t.MapObjects)
                    .ToArray();

                // The sort column and direction come from the first tab of this type. Columns is
                // passed as null, so merged tabs lose their saved column layouts.
                AttributeTableSettings.TabSettings ts = tabSettings.FirstOrDefault(t => t.DataType == dataType);
                newTabSettings[i] = new AttributeTableSettings.TabSettings(dataType, mapObjects, null, ts.SortedByAttribute,
                    ts.SortDirection);
            }

            tabSettings = newTabSettings;
        }

        DataType activeTabDataType = default;
        // When the stored name does not parse, the first tab's type is used. With no tabs,
        // activeTabDataType keeps whatever value the failed parse left.
        if (!ActiveTabDataType.TryParseEnum(out activeTabDataType))
        {
            AttributeTableSettings.TabSettings tabSettings1 = tabSettings?.FirstOrDefault();
            if (tabSettings1 is not null)
            {
                activeTabDataType = tabSettings1.DataType;
            }
        }

        return new AttributeTableSettings(
            activeTabDataType,
            tabSettings);
    }

    public class TabSettingsDto
    {
        public string DataType;

        public MapObjectIdentifierDto[] MapObjects;

        public AttributeTableSettings.TabSettings.AttributeColumnSettings[] Columns;

        public string SortedByAttribute;

        public string SortDirection;

        public TabSettingsDto(AttributeTableSettings.TabSettings settings)
        {
            if (settings == null)
                return;

            DataType = settings.DataType.ToString();
            MapObjects =
                settings.MapObjects.Select(id => new MapObjectIdentifierDto(id))
                    .ToArray();

            // The array is assigned by reference, so the DTO and the settings object share one
            // Columns array and changing its elements affects both.
            Columns = settings.Columns;
            SortedByAttribute = settings.SortedByAttribute;
            SortDirection = settings.SortDirection.ToString();
        }

        public AttributeTableSettings.TabSettings ToObject()
        {
            // ParseEnum is given default(DataType) for the data type and ColumnSortDirection.None
            // for the sort direction. A null MapObjects array stays null rather than becoming
            // empty.
            return new AttributeTableSettings.TabSettings(
                DataType.ParseEnum<DataType>(default),
                MapObjects?.Select(m => m.ToNiceObject())
                    .ToArray(),
                Columns,
                SortedByAttribute,
                SortDirection.ParseEnum<ColumnSortDirection>(ColumnSortDirection.None));
        }
    }
}
