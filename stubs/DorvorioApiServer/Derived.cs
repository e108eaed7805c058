// Stand-in for the Dorvorio cloud API (the server the program's API client talks to), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Shared.Models.Internal.InfoPanels.CreateInfoPanel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace DorvorioApiServer
{
    /// <summary>
    /// The documents the cloud builds from a tenant's stored content and the client only reads: per map feature its
    /// filter values (FilterData: the feature's properties but its identifiers, Source the name of the data source
    /// whose layer lists it), per data type, content type and source the summary of those values (FilterAttributes,
    /// made by the shared models' FilterAttributeExtraction), and per data type and content type of the raw records
    /// (ContentType "&lt;type&gt;Raw") the columns they hold (TableAttributes), and per saved asset (a feature with a raw
    /// record, or a surface, whose feature holds its record) its info panel (InfoPanelData: the shared models' default
    /// panel of the raw record's fields). A stored document of one of these kinds takes the place of the one derived for
    /// the same feature or key.
    /// </summary>
    public static class Derived
    {
        /// <summary>The content types of the derived documents.</summary>
        public static readonly string[] Kinds = { "FilterData", "FilterAttributes", "TableAttributes", "InfoPanelData" };

        private static readonly string[] Identifiers = { "ContentId", "ContentType", "DataType", "Name" };
        private static readonly string[] RawBookkeeping = { "ContentId", "ContentType", "DataType", "FileName", "TenantId", "ReferenceContentId" };

        /// <summary>The derived documents of a tenant's stored items.</summary>
        public static List<JsonObject> Of(List<JsonObject> items)
        {
            var features = items.Where(i => Store.GetString(i, "type") == "Feature" && Store.GetString(i, "properties.ContentId") != null).ToList();
            var sources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in items.Where(i => Is(i, "ContentType", "DataSource")))
            {
                foreach (var id in (Store.Get(source, "SubLayers") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                             .SelectMany(l => Store.Get(l, "LayerContent") as JsonArray ?? new JsonArray()))
                {
                    sources.TryAdd(id?.ToString() ?? string.Empty, Store.GetString(source, "Name"));
                }
            }

            var stored = items.Where(i => Is(i, "ContentType", "FilterData")).ToList();
            var described = stored.Select(d => Store.GetString(d, "ReferenceContentId")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var result = features.Where(f => !described.Contains(Store.GetString(f, "properties.ContentId"))).Select(f => FilterData(f, sources)).ToList();

            foreach (var group in stored.Concat(result.ToList()).GroupBy(d => (DataType: Store.GetString(d, "ReferenceDataType"),
                         ContentType: Store.GetString(d, "ReferenceContentType"), Source: Store.GetString(d, "Source"))))
            {
                if (!items.Any(i => Is(i, "ContentType", "FilterAttributes") && Is(i, "FilterDataType", group.Key.DataType) &&
                                    Is(i, "FilterContentType", group.Key.ContentType) && Is(i, "Source", group.Key.Source)))
                {
                    result.Add(Summary(group.Key.DataType, group.Key.ContentType, group.Key.Source, group));
                }
            }

            var dataTypes = features.GroupBy(f => Store.GetString(f, "properties.ContentId"), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => Store.GetString(g.First(), "properties.DataType"), StringComparer.OrdinalIgnoreCase);
            foreach (var group in items.Where(i => (Store.GetString(i, "ContentType") ?? string.Empty).EndsWith("Raw") && Store.Get(i, "ReferenceContentId") != null)
                         .GroupBy(i => (DataType: Store.GetString(i, "DataType") ?? dataTypes.GetValueOrDefault(Store.GetString(i, "ReferenceContentId")),
                             ContentType: Store.GetString(i, "ContentType")[..^3])))
            {
                if (group.Key.DataType != null && !items.Any(i => Is(i, "ContentType", "TableAttributes") &&
                                                                  Is(i, "TableDataType", group.Key.DataType) && Is(i, "TableContentType", group.Key.ContentType)))
                {
                    var columns = group.SelectMany(r => r.Where(p => p.Value is JsonValue && !RawBookkeeping.Contains(p.Key)).Select(p => (JsonNode)p.Key)).DistinctBy(c => c.ToString());
                    result.Add(new JsonObject
                    {
                        ["ContentId"] = Id("TableAttributes", group.Key.DataType, group.Key.ContentType), ["ContentType"] = "TableAttributes",
                        ["FileName"] = "TableAttributes.json", ["TableDataType"] = group.Key.DataType, ["TableContentType"] = group.Key.ContentType,
                        ["Attributes"] = new JsonArray(new JsonObject { ["Name"] = group.Key.ContentType, ["Type"] = "COLUMN", ["Columns"] = new JsonArray(columns.ToArray()) })
                    });
                }
            }

            var panelled = items.Where(i => Is(i, "ContentType", "InfoPanelData")).Select(d => Store.GetString(d, "ReferenceContentId")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var raws = items.Where(i => (Store.GetString(i, "ContentType") ?? string.Empty).EndsWith("Raw") && Store.Get(i, "ReferenceContentId") != null)
                .GroupBy(i => Store.GetString(i, "ReferenceContentId"), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var feature in features.Where(f => !panelled.Contains(Store.GetString(f, "properties.ContentId"))))
            {
                var properties = (JsonObject)Store.Get(feature, "properties");
                // A surface keeps its record in its drawing feature; its panel shows all of it but the image.
                var raw = raws.GetValueOrDefault(Store.GetString(properties, "ContentId")) ?? (Is(properties, "ContentType", "Surface")
                    ? new JsonObject(properties.Where(p => p.Key != "OriginalImagePng").Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())))
                    : null);
                if (raw != null && InfoPanel(properties, raw) is JsonObject panel)
                {
                    result.Add(panel);
                }
            }

            var tenant = items.Select(i => Store.Get(i, "TenantId")).FirstOrDefault(t => t != null);
            result.ForEach(d => d["TenantId"] = tenant?.DeepClone());
            return result;
        }

        private static JsonObject FilterData(JsonObject feature, Dictionary<string, string> sources)
        {
            var properties = (JsonObject)Store.Get(feature, "properties");
            var id = Store.GetString(properties, "ContentId");
            var values = new JsonObject();
            foreach (var pair in properties.Where(p => !Identifiers.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
            {
                values[pair.Key] = pair.Value?.DeepClone();
            }

            return new JsonObject
            {
                ["ContentId"] = Id("FilterData", id), ["ContentType"] = "FilterData", ["FileName"] = "FilterData.json",
                ["ReferenceDataType"] = Store.GetString(properties, "DataType"), ["ReferenceContentType"] = Store.GetString(properties, "ContentType"),
                ["ReferenceContentId"] = id, ["ReferenceContentName"] = Store.GetString(properties, "Name"), ["Tag"] = null,
                ["Source"] = sources.GetValueOrDefault(id ?? string.Empty) ?? "Not Set", ["FilterValues"] = values
            };
        }

        /// <summary>A saved asset's info panel, as the client reads it (InfoPanelViewModelDto); null for a record the panel cannot be made of.</summary>
        private static JsonObject InfoPanel(JsonObject properties, JsonObject raw)
        {
            var id = Store.GetString(properties, "ContentId");
            var record = JObject.Parse(raw.ToJsonString());
            // The asset's own name and data type are its feature's.
            record["Name"] = Store.GetString(properties, "Name");
            record["DataType"] = Store.GetString(properties, "DataType");
            try
            {
                var model = CreateDefaultInfoPanelUtil.GetInfoPanel(Guid.Parse(id), Store.GetString(properties, "ContentType"), record);
                var panel = JsonNode.Parse(JsonConvert.SerializeObject(model, new StringEnumConverter())).AsObject();
                panel["ContentId"] = Id("InfoPanelData", id);
                panel["ContentType"] = "InfoPanelData";
                panel["FileName"] = "InfoPanelData.json";
                return panel;
            }
            catch (Exception)
            {
                // A data type no DataType value names, or two fields of one label: the asset is left without a panel.
                return null;
            }
        }

        private static JsonObject Summary(string dataType, string contentType, string source, IEnumerable<JsonObject> filterData)
        {
            var extraction = new FilterAttributeExtraction(DataType.NotSet, contentType, source);
            extraction.Filters.FilterDataType = dataType;
            extraction.Filters.ContentId = Guid.Parse(Id("FilterAttributes", dataType, contentType, source));
            foreach (var values in filterData.Select(d => Store.Get(d, "FilterValues")).OfType<JsonObject>())
            {
                try
                {
                    extraction.Extract((Dictionary<string, object>)Plain(values));
                }
                catch (Exception)
                {
                    // A record whose values do not fit the kinds the extraction found before (its own assumption) is left out.
                }
            }

            var summary = JsonNode.Parse(JsonConvert.SerializeObject(extraction.GetFilterAttributeCollection())).AsObject();
            summary["FileName"] = "FilterAttributes.json";
            return summary;
        }

        /// <summary>A JSON value as the extraction reads it: objects, lists, strings, longs, doubles, booleans.</summary>
        private static object Plain(JsonNode node)
        {
            switch (node)
            {
                case JsonObject o:
                    return o.Where(p => p.Value != null).ToDictionary(p => p.Key, p => Plain(p.Value));
                case JsonArray a when a.Count > 0 && a.All(e => e is JsonObject):
                    return a.Select(e => (Dictionary<string, object>)Plain(e)).ToList();
                case JsonArray a when a.Count > 0 && a.All(e => e is JsonValue v && v.TryGetValue(out long _)):
                    return a.Select(e => e.GetValue<long>()).ToList();
                case JsonArray a:
                    return a.Select(e => e?.ToString()).ToList();
                case JsonValue v when v.TryGetValue(out bool b):
                    return b;
                case JsonValue v when v.TryGetValue(out long l):
                    return l;
                case JsonValue v when v.TryGetValue(out double d):
                    return d;
                default:
                    return node?.ToString();
            }
        }

        private static bool Is(JsonObject item, string property, string value) =>
            string.Equals(Store.GetString(item, property), value, StringComparison.OrdinalIgnoreCase);

        /// <summary>The same id for the same derived document on every request.</summary>
        private static string Id(params string[] key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("/", key)))).ToString();
    }
}
