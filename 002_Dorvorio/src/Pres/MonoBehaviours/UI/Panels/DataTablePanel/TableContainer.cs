/*
 * Keeps the attribute tables of map objects, one TableData per key that pairs a DataType with a
 * content type string, and fills their rows from the web client. Init must run first, because it
 * creates the dictionaries and reads the key pairs from the ContentManager's table attributes.
 * AddNewDataType or AddToTableModel create a table for a key, and AddNewRow or AddListRow add
 * rows. SetEmptyRowValue fills a new row with placeholders and records its id in TableItemPool,
 * and GetMapObjectAttribute later replaces the placeholders with fetched values and removes the
 * id. Listeners follow progress through NewRowAdded and GotRawAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataTable;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Table;
using Newtonsoft.Json;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class TableContainer
    {
        /// <summary>
        /// Holds one pair per table attribute entry, filled by Init; AddToTableModel picks its keys
        /// from this list.
        /// </summary>
        public readonly List<KeyValuePair<DataType, string>> TableKeyValuePair =
            new List<KeyValuePair<DataType, string>>();
        
        /// <summary>
        /// Map objects per key that AddListRow fetches; AddNewDataType creates an empty list for
        /// each new key.
        /// </summary>
        public readonly Dictionary<KeyValuePair<DataType, string>, List<MapObject>>
            SelectedMapObjectsKeVal =
                new Dictionary<KeyValuePair<DataType, string>, List<MapObject>>();

        public List<TableAttributesContent> TableAttr
        {
            // Reads the ContentManager singleton's list on every access, so additions made through
            // this property change that shared list.
            get { return Singleton<ContentManager>.Instance.TableAttributes; }
        }

        public Dictionary<KeyValuePair<DataType, string>, TableData> AttributeTableModel { get; private set; }
        public Action<KeyValuePair<DataType, string>> GotRawAttribute;
        public Action<bool> NewRowAdded;
        private TableData TableData { get; set; }
        /// <summary>
        /// Ids of rows still holding placeholders: SetEmptyRowValue adds them, and they are removed
        /// when fetched data for that row arrives.
        /// </summary>
        public Dictionary<KeyValuePair<DataType, string>, List<Guid>> TableItemPool;

        public void Init()
        {
            AttributeTableModel = new Dictionary<KeyValuePair<DataType, string>, TableData>();
            TableData = new TableData();
            TableItemPool = new Dictionary<KeyValuePair<DataType, string>, List<Guid>>();

            foreach (var key in TableAttr.Select(i => new
            {
                i.TableDataType,
                i.TableContentType
            }))
            {
                // GetDataType turns the stored data type string into a DataType, while the pair
                // keeps the content type string unchanged.
                TableKeyValuePair.Add(new KeyValuePair<DataType, string>(key.TableDataType.GetDataType(), key.TableContentType));
            }
        }

        private void SetProspectAttr()
        {
            var attributesContent = new TableAttributesContent
            {
                ContentId = new Guid(),
                ContentType = "TableAttributes",
                TableDataType = "Prospect",
                TableContentType = "NpdProspect"
            };

            var table = new TableAttributes
            {
                Type = "COLUMN"
            };
            table.Columns.Add("Name");
            table.Columns.Add("ReportedByCompany");
            table.Columns.Add("Block");
            table.Columns.Add("ProspectType");
            table.Columns.Add("Case");
            table.Columns.Add("ReferenceDocument");
            table.Columns.Add("AssessmentYear");
            table.Columns.Add("StructuralElement");
            table.Columns.Add("TypeOfTrap");
            table.Columns.Add("WaterDepthMeterMsl");
            table.Columns.Add("SeismicDatabase");
            table.Columns.Add("Probability(TotalCase)");
            table.Columns.Add("Probability(OilCase)");
            table.Columns.Add("Probability(GasCase)");
            table.Columns.Add("Probability(OilAndGasCase)");
            table.Columns.Add("Probability(ReservoirP1)");
            table.Columns.Add("Probability(TrapP2)");
            table.Columns.Add("Probability(ChargeP3)");
            table.Columns.Add("Probability(RetentionP4)");
            attributesContent.Attributes.Add(table);

            // The entry is added only when no attribute with the content type "NpdProspect" exists
            // yet, so repeated calls add it once.
            if (TableAttr.Where(x =>
                    x.TableContentType == attributesContent.TableContentType).ToList().Count ==
                0)
            {
                TableAttr.Add(attributesContent);
            }
        }

        public void AddToTableModel(Dictionary<DataType, TableData> tableContent)
        {
            foreach (var item in tableContent)
            {
                // Takes the first pair with the matching DataType, and a DataType with no pair in
                // TableKeyValuePair throws here. An existing table for the key is replaced, but
                // its pool list is kept.
                var key = TableKeyValuePair.Where(x => x.Key == item.Key).ElementAt(0);
                AttributeTableModel[key] = item.Value;
                if (!TableItemPool.ContainsKey(key))
                {
                    TableItemPool.Add(key, new List<Guid>());
                }
            }
        }

        public void AddNewDataType(KeyValuePair<DataType, string> tabKey)
        {
            // Nothing happens for a key that already has a table, so the Add calls below never
            // meet a duplicate key.
            if (!AttributeTableModel.Keys.Contains(tabKey))
            {
                // Needs an attribute entry whose content type and data type text both match the
                // key; ElementAt(0) throws if there is none.
                var table = TableAttr.Where(x =>
                    x.TableContentType == tabKey.Value && x.TableDataType == tabKey.Key.ToString());
                TableData = GetColumn(table.ElementAt(0).Attributes);

                AttributeTableModel.Add(tabKey, TableData);
                TableItemPool.Add(tabKey, new List<Guid>());
                SelectedMapObjectsKeVal.Add(tabKey, new List<MapObject>());
            }
        }

        private TableData GetColumn(List<TableAttributes> attributeToFetch)
        {
            var tableData = new TableData();
            // If several attributes have the type "COLUMN", the last one sets the columns; with
            // none, Columns and Rows stay null. Columns refers to the attribute's own list, so a
            // change to one shows in the other.
            foreach (var col in attributeToFetch)
            {
                if (col.Type == "COLUMN")
                {
                    tableData.Columns = new List<string>();
                    tableData.Columns = col.Columns;
                    tableData.Rows = new Dictionary<MapObject, List<string>>();
                }
            }

            return tableData;
        }

        public void AddNewRow(MapObject mapObject)
        {
            // The key's table must already exist. An object that already has a row is ignored, so
            // no second request is sent for it.
            if (!AttributeTableModel[mapObject.DataTypeContentKeyVal].Rows.ContainsKey(mapObject))
            {
                SetEmptyRowValue(mapObject.DataTypeContentKeyVal, mapObject);
                Debug.Log("NewRow Added" + mapObject.NameRef + $" ");

                NewRowAdded?.Invoke(true);
                GetSingleDataFromCloud(mapObject);
            }
        }

        public void AddListRow()
        {
            // NewRowAdded is raised before any request is made, even when there are no selected
            // objects.
            NewRowAdded?.Invoke(true);

            if (SelectedMapObjectsKeVal.Count != 0)
            {
                foreach (var selectedMapObject in SelectedMapObjectsKeVal)
                {
                    GetListDataFromCloud(selectedMapObject.Key, selectedMapObject.Value);
                }
            }
        }

        public void SetEmptyRowValue(KeyValuePair<DataType, string> tabKey, MapObject mapObject)
        {
            var row = new List<string>();
            // Builds one "Data N/A" cell per column and then puts the name in the first cell, so
            // the table needs at least one column. Adding a map object that already has a row
            // throws, which AddNewRow guards against.
            foreach (var col in AttributeTableModel[tabKey].Columns)
            {
                row.Add("Data N/A");
            }

            row[0] = mapObject.NameRef;
            AttributeTableModel[tabKey].Rows.Add(mapObject, row);
            TableItemPool[tabKey].Add(mapObject.ContentId);
        }

        private void GetListDataFromCloud(KeyValuePair<DataType, string> tabKey, List<MapObject> mapObjects)
        {
            var ids = new List<Guid>();
            // Ids are sent in batches. Because count lags the list size by one, the first request
            // carries 152 ids and each later full one carries 151; for example, 400 objects give
            // requests of 152, 151 and a final 97.
            var count = 0;
            foreach (var mapObject in mapObjects)
            {
                ids.Add(mapObject.ContentId);
                if (count > 150)
                {
                    GetMapObjectAttribute(tabKey, ids);
                    ids.Clear();
                    count = 0;
                }

                count++;
            }

            GetMapObjectAttribute(tabKey, ids);
        }

        private void GetSingleDataFromCloud(MapObject mapObject)
        {
            GetMapObjectAttribute(mapObject.DataTypeContentKeyVal, new List<Guid> { mapObject.ContentId });
        }

        private void GetMapObjectAttribute(KeyValuePair<DataType, string> tabKey, List<Guid> ids)
        {
            var tabKeyVal = new KeyValuePair<DataType, string>();
            // The "NpdProspect" content type is requested as "Prospect"; any other content type is
            // sent as is.
            var dataType = tabKey.Value == "NpdProspect" ? "Prospect" : tabKey.Value;

            SessionManager.Instance.WebClient.GetRawDataItemList(dataType, ids, (req, res) =>
            {
                // This callback runs when the response arrives, so the rows update after this
                // method has returned.
                if (res.IsNonNullAndSuccess())
                {
                    var data = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                    var dataString = data.result.ToString();
                    // The result field holds a JSON array as text, and each element is parsed
                    // again into a name-to-value dictionary.
                    var rows = JsonConvert.DeserializeObject<object[]>(dataString);

                    if (rows != null && rows.Length != 0)
                    {
                        foreach (var row in rows)
                        {
                            var dic = JsonConvert
                                .DeserializeObject<Dictionary<string, object>>(row.ToString());

                            var map = GetMapObjectReference(tabKey, dic);
                            // Items whose ReferenceContentId matches no row of this key are
                            // skipped.
                            if (map != null)
                            {
                                AttributeTableModel[map.DataTypeContentKeyVal].Rows[map] =
                                    UpdateSingleRowValue(map.DataTypeContentKeyVal, dic);

                                // The event reports the key of the last matched item, and the
                                // default pair if no item matched.
                                tabKeyVal = map.DataTypeContentKeyVal;

                                TableItemPool[map.DataTypeContentKeyVal].Remove(map.ContentId);
                            }
                        }

                        GotRawAttribute?.Invoke(tabKeyVal);
                        return;
                    }

                    Debug.Log($"Got Empty value for.{tabKey.Key}");
                    // An empty result and a failed request both raise GotRawAttribute with a
                    // default DataType and an empty content type.
                    GotRawAttribute?.Invoke(new KeyValuePair<DataType, string>(default(DataType), ""));
                    return;
                }
                Debug.Log("Raw Attribute failed." + res.FormatMessage());
                GotRawAttribute?.Invoke(new KeyValuePair<DataType, string>(default(DataType), ""));
            });
        }

        private MapObject GetMapObjectReference(KeyValuePair<DataType, string> tabKey, Dictionary<string, object> dic)
        {
            // A linear search that compares each row's ContentId with the item's
            // ReferenceContentId as text, so every item must carry that field.
            foreach (var mapObject in AttributeTableModel[tabKey].Rows)
            {
                if (mapObject.Key.ContentId.ToString() == dic["ReferenceContentId"].ToString())
                {
                    return mapObject.Key;
                }
            }

            return null;
        }

        private List<string> UpdateSingleRowValue(KeyValuePair<DataType, string> tabKey,
            Dictionary<string, object> response)
        {
            var row = new List<string>();

            // Cells follow the table's column order, and each is looked up in the response by its
            // column name.
            foreach (var col in AttributeTableModel[tabKey].Columns)
            {
                // A missing or null value in the response is shown as "Data N/A".
                row.Add(response.TryGetValue(col, out var value) ? value?.ToString() ?? "Data N/A" : "Data N/A");
            }

            return row;
        }

        public void DeserializeTableAttribute(string jsonObj)
        {
            var itrKey = new List<KeyValuePair<DataType, string>>();
            var contentObj = JsonConvert.DeserializeObject<Dictionary<string, TableDataDto>>(jsonObj);

            if (contentObj != null)
            {
                foreach (var cont in contentObj)
                {
                    // Each key is split at the comma. The first character of the first part and
                    // the last character of the second part are dropped before the parts become a
                    // DataType and a content type.
                    var itrVal = cont.Key.Split(',');
                    var contentWithDataType = new KeyValuePair<DataType, string>(itrVal[0].Remove(0, 1).GetDataType(),
                        itrVal[1].Remove(itrVal[1].Length - 1, 1));

                    itrKey.Add(contentWithDataType);
                }
            }
        }
    }

    /// <summary>
    /// One attribute table: the column names, plus one row of cell texts per map object, in column
    /// order.
    /// </summary>
    public class TableData
    {
        public List<string> Columns { get; set; }
        public Dictionary<MapObject, List<string>> Rows { get; set; }
    }
}
