/*
 * Collects the map objects shown in the data table, groups them by data type and fetches their raw
 * attribute records through the session's web client. Setting TableMapObjects starts a chain.
 * GetDataType registers each unseen data type and raises NewDataType. GetMapObject fills that
 * type's list and raises MapObjectupdated. GetMapObjectId then requests attributes for every
 * registered type. Each successful response is parsed, reduced to simple scalar fields and passed
 * with its data type to OnRawAttributeValue subscribers. DataTypeMapObjects is the shared state
 * that all these steps read and extend.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using System.Linq;


namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class DataTableManager : AbstractManager
    {
        
        private static DataTableManager _instance;
        public static DataTableManager Instance => GetInstance(ref _instance);

        public event System.Action<DataType> NewDataType;
        public event System.Action<DataType, List<Dictionary<string, object>>> OnRawAttributeValue;

        public WatchableList<MapObject> TableMapObjects { get; set; }
        public WatchableList<MapObject> SingleRowMapObjects { get; set; }
        public WatchableList<string> MapObjectsRawAttributes { get; set; }
        

		private string[][] _rows;
        private string[] _attributeToExclude;


        public class TableData
        {
            public string[] Headers;
            public string[][] Rows;
            public List<MapObject> MapObjects;

            public TableData(string[] headers, string[][] rows, List<MapObject> mapObjects)
            {
                Headers = headers;
                Rows = rows;
                MapObjects = mapObjects;
            }

            public TableData()
            {
                
            }
        }
        protected override void Init()
        {
            TableMapObjects = new WatchableList<MapObject>(null, null);
            MapObjectsRawAttributes = new WatchableList<string>(null, null);
            SingleRowMapObjects = new WatchableList<MapObject>(null, null);
            // Keys are matched exactly and case-sensitively in GenericAttributeValue. These fields
            // are removed from every record passed to OnRawAttributeValue.
            _attributeToExclude = new[] { "ReferenceContentId", "id", "ContentId", "ContentType", "TenantId", "FileName", "_rid", "_self", "_etag", "_attachments", "_ts" };
			// These three subscriptions form the chain. A change to TableMapObjects reaches the
			// web request only through them.
			TableMapObjects.OnValueChanged += GetDataType;
			NewDataType += GetMapObject;
            MapObjectupdated += GetMapObjectId;
        }


		public class TableContainer
        {
            
        }

        private readonly Dictionary<DataType, TableData> _mapObjectTableData = new();
		public Dictionary<DataType, List<MapObject>> DataTypeMapObjects = new();
		/// <summary>
		/// Only data types not yet in DataTypeMapObjects raise NewDataType, so this method does not
		/// refresh the list of a type that is already known. Example: if objects have types A, A
		/// and B, and A is already known, NewDataType is raised once, for B.
		/// </summary>
		private void GetDataType()
        {
            foreach(var mapObject in TableMapObjects)
            {
               
                if(!DataTypeMapObjects.ContainsKey(mapObject.DataType))
                {
					DataTypeMapObjects.Add(mapObject.DataType, new List<MapObject>());
                    NewDataType?.Invoke(mapObject.DataType);
                }             
            }                     
		}
		
        /// <summary>
        /// Every object's data type must already be a key, or the Dictionary indexer throws
        /// KeyNotFoundException. Objects are appended without a duplicate check, and a re-request
        /// for all types follows.
        /// </summary>
        public void UpdateDataTypeMapObject(List<MapObject> newMapObject)
        {
			foreach (var mapObject in newMapObject)
			{
				DataTypeMapObjects[mapObject.DataType].Add(mapObject);
			}
			MapObjectupdated?.Invoke();
		}

		private void GetMapObject(DataType dataType)
        {

            foreach (var mapObject in TableMapObjects)
            {
                // The Contains check keeps the list free of duplicates when the same object
                // appears again in TableMapObjects.
                if (!DataTypeMapObjects[dataType].Contains(mapObject) && mapObject.DataType == dataType)
                {
                    DataTypeMapObjects[dataType].Add(mapObject);
                }
            }
            // Fires once for each newly registered type. Each firing re-requests attributes for
            // every registered type, not only the new one.
            MapObjectupdated?.Invoke();
        }


		private System.Action MapObjectupdated;
        /// <summary>
        /// Sends one request per registered data type. The content type and data type come from the
        /// last object in that type's list. A type whose list is empty still sends a request, with
        /// an empty id list.
        /// </summary>
        public void GetMapObjectId()
        {
            foreach (var dataTypeMapObject in DataTypeMapObjects)
            {
                List<Guid> listOfMapObjectid = new List<Guid>();
				string mapObjectContentType = string.Empty;
                DataType mapObjectDataType = 0;
                foreach(var mapObject in dataTypeMapObject.Value)
                {
                    listOfMapObjectid.Add(mapObject.ContentId);
                    mapObjectContentType  = mapObject.ContentType;
                    mapObjectDataType = mapObject.DataType;
				}
				GetMapObjectAttribute(mapObjectDataType, mapObjectContentType, listOfMapObjectid);
			}
		}
		//We assume that user can only access mapObject from a single DataType at the same time - since PopUp is only available to single DataType.
		public void GetMapObjectAttribute(DataType dataType, string contentType, List<Guid> ids)
        {
            // In the callback, only a non-null, successful response is processed. Failures raise
            // no event.
            SessionManager.Instance.WebClient.GetRawDataItemList(contentType, ids, (req, res) =>
            {
				
				if (res is not null && res.IsSuccess)
				{
					OnGotRawData(res, dataType);
				}
			});

		}


		private void OnGotRawData(HTTPResponse res, DataType dataType)
        {

			var json = res.DataAsText;

            List<Dictionary<string, object>> attributeValues = new List<Dictionary<string, object>>();

			// Parsing happens in layers. The envelope's result is turned back into text and parsed
			// as an array. Each item is then re-serialised and parsed into a dictionary with
			// string keys.
			var response = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(json);
            var items = JsonConvert.DeserializeObject<object[]>(response.result.ToString());
            var referenceContentId = string.Empty;

            if (items != null)
            {
				foreach (var item in items)
				{
                    var attributeValue = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.ToString());
                    // Every item must carry a ReferenceContentId key. Otherwise the indexer throws
                    // before OnRawAttributeValue is raised.
                    referenceContentId = attributeValue["ReferenceContentId"].ToString();

                    attributeValues.Add(GenericAttributeValue(attributeValue));
				}
                // Raised once per response, with all items for that data type. It is not raised
                // when the result parses to null.
                OnRawAttributeValue?.Invoke(dataType, attributeValues);
			}
		}
	
        private Dictionary<string, object> GenericAttributeValue(Dictionary<string, object> rawAttributeValue)
        {
            var attributeValue = new Dictionary<string, object>();

            foreach (var keyAndValue in rawAttributeValue)
            {

                // Only scalar values pass. Json.NET gives integers as long, fractional numbers as
                // double, and nested objects or arrays as tokens, so tokens and booleans are
                // dropped.
                if (keyAndValue.Value is string || keyAndValue.Value is int || keyAndValue.Value is long || keyAndValue.Value is float || keyAndValue.Value is double || keyAndValue.Value is decimal || keyAndValue.Value is DateTime)
                {
                    if (!_attributeToExclude.Contains(keyAndValue.Key))
						attributeValue.Add(keyAndValue.Key, keyAndValue.Value);
				}
            }
            return attributeValue;
        }
	}
}
