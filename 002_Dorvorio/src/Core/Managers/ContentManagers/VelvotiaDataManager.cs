/*
 * Fetches Velvotia licence and field content through the session web client and answers whether a
 * map object has such data. The constructor starts two requests: licence items are indexed by
 * licence name into a dictionary, and the ids of fields with data are stored as a Guid list. Both
 * fill in asynchronously, so the HasData checks for licences, BAAs, fields and discoveries return
 * false until their callbacks have run. Per-object field data and the JALLATOR properties are
 * loaded on demand and passed to callbacks with a success flag, while the parameterless
 * LoadFieldData fills a list and raises OnFieldDataLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData.Licence;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.JALLATOR;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Handles loading and providing data from Dataservices for MapObject using the QuanorenDataModal.
    /// This class only accounts for some states and data loading.
    /// </summary>
    public class VelvotiaDataManager
    {
        /// <summary>
        /// False until a successful licence search has stored at least one entry.
        /// </summary>
        public bool HasLicenceData => _licenceData.Count > 0;
        public bool HasFieldData => _fields.HasContent();
        
        /// <summary>
        /// Keyed by each item's "Licence" value, each entry holding that item's full values; the
        /// first item per key wins.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _licenceData = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Content ids of fields and discoveries with Velvotia data; null until LoadAvailableFields
        /// succeeds, which is why the HasData checks test for null.
        /// </summary>
        private List<Guid> _fields;
        /// <summary>
        /// Rebuilt by the parameterless LoadFieldData, one dictionary per returned item.
        /// </summary>
        private List<Dictionary<string, object>> _fieldData = new List<Dictionary<string,object>>();

        private const string _licenceNameKey = "Licence";
        private const string _fieldNameKey = "Licence";
        
        /// <summary>
        /// Raised after the licence dictionary has been rebuilt; not raised when the search fails.
        /// </summary>
        public Action OnLicenceDataLoaded;
        public Action OnFieldDataLoaded;

        /// <summary>
        /// Both requests are only started here and their callbacks run later, so a handler attached
        /// to OnLicenceDataLoaded right after construction still hears when licences are ready.
        /// </summary>
        public VelvotiaDataManager()
        {
            LoadLicenceData();
            LoadAvailableFields();
        }

        /// <summary>
        /// Unwraps the response in three passes: the cosmos wrapper, its result as a JSON array,
        /// then the first element as JallatorProperties. An empty array makes dataArray[0] throw,
        /// which the catch turns into (null, false).
        /// </summary>
        public void GetJallatorProperties(Action<JallatorProperties, bool> onLoaded)
        {
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("JallatorProperties", (req, res) =>
            {
                if (res is {IsSuccess: true})
                {
                    try
                    {
                        var wrapper = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                        var dataArray = JsonConvert.DeserializeObject<object[]>(wrapper.result.ToString());
                        var properties = JsonConvert.DeserializeObject<JallatorProperties>(dataArray[0].ToString());

                        // The flag is false when the element deserializes to null, such as a JSON
                        // null.
                        onLoaded?.Invoke(properties, properties is not null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"GetJallatorProperties failed parsing: {e}");
                        onLoaded?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("GetJallatorProperties failed: " + res.FormatMessage());
                    onLoaded?.Invoke(null, false);
                }
            });
        }

        private void LoadLicenceData()
        {
            // Both conditions must hold: licence-data content whose Type is the BD Book licence
            // data.
            var filterModel = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", "LicenceData"),
                new QueryParameterDto("and", "Type", "=", "BD Book licence data")
            );

            SessionManager.Instance.WebClient.Search(filterModel, (request, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var licences = new List<string>();
                    // Cleared only inside the success path, so a failed reload keeps the earlier
                    // entries.
                    _licenceData.Clear();
                    
                    var deserialized = JsonConvert.DeserializeObject<RootObject>(res.DataAsText);
                    foreach (var metadata in deserialized.Result)
                    {
                        // Each item's values are parsed twice: fully as the dictionary to store,
                        // and into LicenceValues just to read the name key.
                        var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(metadata.Values.ToString());
                        var licenceValues = JsonConvert.DeserializeObject<LicenceValues>(metadata.Values.ToString());
                        var key = licenceValues.Licence;
                        
                        // A repeated licence name keeps the first entry and the name is collected
                        // for the warning; for example, three items for PL001 store the first and
                        // log "had 2 duplicates" listing PL001 twice.
                        if (_licenceData.ContainsKey(key))
                        {
                            licences.Add(key);
                        }
                        else
                        {
                            _licenceData.Add(key, values);
                        }
                    }

                    if (licences.HasContent())
                    {
                        Debug.LogWarning($"VelvotiaDataManager.LoadLicenceData had {licences.Count} duplicates:\n{string.Join("\n", licences)}");   
                    }
                    
                    OnLicenceDataLoaded?.Invoke();
                }
                else
                {
                    Debug.LogError("Velvotia licence data parsing failed. " + res.FormatMessage());
                }
            });
        }
        
        private void LoadAvailableFields()
        {
            // Uses Filter rather than Search and reads the result as a bare list of content ids;
            // on failure _fields keeps its earlier value, null at first.
            var queryParams = new[]
            {
                new QueryParameterDto("and", "ContentType", "=", "FieldData"),
                new QueryParameterDto("and", "Source", "=", "Velvotia E&P Consulting")
            };
            SessionManager.Instance.WebClient.Filter(queryParams, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var data = res.GetDataModelResultToJsonString();
                    _fields = JsonConvert.DeserializeObject<List<Guid>>(data);
                }
                else
                {
                    Debug.LogError("LoadAvailableFields failed. " + res.FormatMessage());
                }
            });
        }
        
        /// <summary>
        /// Anything but a field or discovery throws before any request is made, so the callback
        /// never runs for it.
        /// </summary>
        public void LoadFieldData(MapObject fieldOrDisc, Action<QuanorenFieldModel[], bool> onFinished)
        {
            if (fieldOrDisc.DataType != DataType.Field && fieldOrDisc.DataType != DataType.Discovery)
            {
                throw new NotSupportedException($"QuanorenFieldDataModal only supports fields and discoveries. Entered '{fieldOrDisc.DataType.Name()}'");
            }
            
            var searchParam = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", "FieldData"),
                new QueryParameterDto("and", "Source", "=", "Velvotia E&P Consulting"),
                new QueryParameterDto("and", "ReferenceContentId", "=", fieldOrDisc.ContentId)
            );

            SessionManager.Instance.WebClient.Search(searchParam, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        // Every result item becomes a dictionary; an item without a "Type" key
                        // makes the lookups below throw, which the catch reports as (null, false).
                        var data = res.GetDataModelResultAsJsonObjectArray()
                            .Select(d => JsonConvert.DeserializeObject<Dictionary<string, object>>(d.ToString()))
                            .ToArray();

                        const string licenceeType = "JALLATOR Licensees";
                        // Only the first licensee item is used; its "Values" holds the
                        // JallatorOwnership array.
                        var licenseesWrapper = data.FirstOrDefault(e => e["Type"].ToString() == licenceeType)?["Values"];
                        var hasLicensees = licenseesWrapper != null;
                        
                        // All other items are parsed together into field models named after the
                        // map object.
                        var fieldModel = QuanorenFieldModel.ParseModel(
                            data.Where(e => e["Type"].ToString() != licenceeType).ToArray(),
                            (string)fieldOrDisc.Name
                        );
                        
                        if (hasLicensees)
                        {
                            var licensees = JsonConvert.DeserializeObject<JallatorOwnership[]>(licenseesWrapper.ToString());
                            // The same licensee array is attached to every returned model.
                            foreach (var field in fieldModel)
                            {
                                field.Licencees = licensees;
                            }
                        }
                        
                        onFinished?.Invoke(fieldModel, true);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"LoadFieldData failed parsing. {e}");
                        onFinished?.Invoke(null, false);
                    }
                }
                else
                {
                    Debug.LogError("LoadFieldData failed. " + res.FormatMessage());
                    onFinished?.Invoke(null, false);
                }
            });
        }

        /// <summary>
        /// Loads every Velvotia field data item, not one object's, into _fieldData and raises
        /// OnFieldDataLoaded on success.
        /// </summary>
        public void LoadFieldData()
        {
            var filterModel = new SearchFilterDto(
                new QueryParameterDto("and", "ContentType", "=", "FieldData"),
                new QueryParameterDto("and", "Source", "=", "Velvotia E&P Consulting")
            );

            SessionManager.Instance.WebClient.Search(filterModel, (request, res) =>
            {
                if (res is {IsSuccess: true})
                {
                    _fieldData.Clear();
                    foreach (var t in res.GetDataModelResultAsJsonObjectArray())
                    {
                        var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(t.ToString());
                        _fieldData.Add(values);
                    }
                    OnFieldDataLoaded?.Invoke();
                }
                else
                {
                    Debug.LogError("Velvotia field data parsing failed. " + res.FormatMessage());
                }
            });
        }

        /// <summary>
        /// Licences are looked up by their normalised name and other types such as BAAs by the raw
        /// name, matching HaLicencesData and HasBaaData; for example, a licence named "PL 057" is
        /// found under "PL057". A missing entry throws NullReferenceException, so those checks can
        /// be run first to avoid it.
        /// </summary>
        public VelvotiaLicenceModel GetLicenceData(DataType dataType, string dataName, Guid contentId)
        {
            var searchKey = dataName;
            if (dataType == DataType.Licence)
            {
                searchKey = GetFixedLicenceName(dataName);
            }
            
            if (_licenceData.TryGetValue(searchKey, out var licenceModel))
            {
                // dataName, not the normalised key, is passed on to the model.
                return VelvotiaLicenceModel.ParseModel(licenceModel, dataName, contentId);
            }

            throw new NullReferenceException("Can't find Velvotia data for licence/baa: " + dataName);
        }

        public bool HasData(Licence licence)
        {
            return HaLicencesData((string)licence.Name);
        }

        public bool HaLicencesData(string licenceName)
        {
            // Returns false before any licence entry exists.
            if(!HasLicenceData) return false;
            
            var fixedName = GetFixedLicenceName(licenceName);
            return _licenceData.ContainsKey(fixedName);
        }

        public bool HasData(Baa baa)
        {
            return HasBaaData((string)baa.Name);
        }

        public bool HasBaaData(string baaName)
        {
            if(!HasLicenceData) return false;
            
            return _licenceData.ContainsKey(baaName);
        }

        public bool HasData(Field field)
        {
            return _fields != null && _fields.Contains(field.ContentId);
        }

        public bool HasData(Discovery disc)
        {
            return _fields != null && _fields.Contains(disc.ContentId);
        }

        public bool HasData(MapObject mapObject)
        {
            // Prospects count as having data without any lookup; unlisted types never do.
            switch (mapObject)
            {
                case Licence licence:
                    return HasData(licence);
                case Baa baa:
                    return HasData(baa);
                case Field field:
                    return HasData(field);
                case Discovery disc:
                    return HasData(disc);
                case Prospect:
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Removes spaces and adds a "PL" prefix when missing: "PL 123" gives "PL123" and "123 B"
        /// gives "PL123B". The prefix test is case-sensitive, so "pl123" becomes "PLpl123".
        /// </summary>
        private string GetFixedLicenceName(string licenceName)
        {
            var split = licenceName.Split(' ');
            licenceName = string.Join(string.Empty, split);
                
            if (licenceName.StartsWith("PL") == false)
            {
                return "PL" + licenceName;
            }

            return licenceName;
        }
        
        /// <summary>
        /// Reads only the licence name from an item's values; other keys are ignored.
        /// </summary>
        internal class LicenceValues
        {
            [JsonProperty(_licenceNameKey)] public string Licence { get; set; }
        }
    }
}
