/*
 * Loads the applications of one company and year through the web client's search and exposes them
 * as a list that can be rearranged, with combined loading and error flags. Each application then
 * loads its own prospects. Loaded applications are ordered by the saved ContentId priority, and
 * every later change to the list rewrites that priority and raises OnPriorityApplied. IsLoading
 * stays true while the application search or any application's prospect search is pending. Two
 * static lists act as scratch buffers shared across instances, and each callback clears one before
 * filling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.NOD.Applications;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using Newtonsoft.Json;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  public class ApaModel : IDisposable {
    public readonly string Company;
    public readonly int Year;
    private readonly ApplicationPriorityPreferences _priorityPreferences;
    public Action OnPriorityApplied;

    public bool HasData => Applications?.Count > 0;
    
    public readonly RearrangableList<ApplicationData> Applications = new();

    /// <summary>
    /// IsLoading is never set directly: it is recomputed from the two private flags whenever either
    /// of them changes.
    /// </summary>
    public readonly BoolWatchable IsLoading = new();
    public readonly BoolWatchable HasError = new();
    private readonly BoolWatchable _isLoadingApplications = new();
    private readonly BoolWatchable _hasAnyApplicationsLoading = new();

    private void RefreshIsLoading() {
      IsLoading.Value = _isLoadingApplications.Value || _hasAnyApplicationsLoading.Value;
    }
    
    private void RefreshAnyApplicationLoading() {
      // Runs on every change to an application's IsLoadingProspects, so this flag drops only once
      // no application is still loading.
      _hasAnyApplicationsLoading.Value = Applications?.HasAny(a => a.IsLoadingProspects) ?? false;
    }
    
    public ApaModel(string company, int year, ApplicationPriorityPreferences priorityPreferences) {
      Company = company;
      Year = year;
      _priorityPreferences = priorityPreferences;
      _isLoadingApplications.OnValueChanged += RefreshIsLoading;
      _hasAnyApplicationsLoading.OnValueChanged += RefreshIsLoading;

      // A blank company or a year of 1 or less skips loading and the change subscription. That
      // leaves an empty model whose priority is never saved.
      if (company.IsNullOrEmpty() || year <= 1) return;
      LoadApplications();
      Applications.OnAnyChange += RefreshPriorityPreferences;
    }
    
    /// <summary>
    /// Static scratch buffer shared by all ApaModel instances. It is cleared at the start of each
    /// successful response and copied into Applications before the callback returns.
    /// </summary>
    private static readonly List<ApplicationData> _applicationsCache = new();

    private void LoadApplications() {
      _isLoadingApplications.Value = true;
      
      // The server-side filter matches raw application content whose ApplicationYear equals Year.
      // The company is filtered on the client below.
      var filter = new List<QueryParameterDto> {
        new("AND", "ContentType", "=", "ApplicationAreaRaw"),
        new("AND", "ApplicationYear", "=", Year),
      };

      // Requests only these fields, and every key read below comes from this list.
      var searchFilter = new SearchFilterDto(new List<string> 
          { "Name", "ReferenceContentId", "ApplicationId", "ApplicationYear",  "Region", 
            "Operator", "ApplicationDeliveredBy", "FeePaidBy", "Participants", "LicenseReferenceForAdditionalAcreage"}, filter.ToArray());

      SessionManager.Instance.WebClient.Search(searchFilter, (req, res) => {
        if (res.IsNonNullAndSuccess()) {
          
          try {
            var jsonObjectArray = res.GetDataModelResultAsJsonObjectArray();

            _applicationsCache.Clear();

            foreach (var obj in jsonObjectArray) {
              // Each result is parsed again into a key-to-object map so fields can be read by
              // name.
              var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(obj.ToString());

              try {
                // operator is reserved word
                var operatorPartner = jsonData["Operator"].ToString();
                var applicationDeliveredBy = jsonData["ApplicationDeliveredBy"].ToString();
                var feePaidBy = jsonData["FeePaidBy"].ToString();
                var participantsJson = GetOrEmpty(jsonData, "Participants");
                
                // A plain substring test on the raw participants JSON: any occurrence of the
                // company name keeps the application, and a blank participants field drops it.
                if (!participantsJson.Contains(Company)) continue;
                
                var name = jsonData.GetValueOrDefault("Name", string.Empty).ToString();
                // Guid.Parse throws on a missing or malformed id, which is caught as an error for
                // this item.
                var contentId = Guid.Parse(jsonData.GetValueOrDefault("ReferenceContentId", string.Empty).ToString());
                var mapObjId = new MapObjectIdentifier(name, contentId, "Application", DataType.Application);

                var applicationId = GetOrEmpty(jsonData, "ApplicationId");
                var region = jsonData["Region"].ToString();
                var pl = jsonData["LicenseReferenceForAdditionalAcreage"].ToString();
                var participants = participantsJson.IsNullOrEmpty() 
                  ? null : JsonConvert.DeserializeObject<ApplicationParticipantInfoDto[]>(participantsJson);

                if (participants != null) {
                  // Each participant is rebuilt with two flags set by exact name match against the
                  // top-level ApplicationDeliveredBy and FeePaidBy. For example, a FeePaidBy of
                  // "X" marks only the participant named "X".
                  for (var i = 0; i < participants.Length; i++) {
                    var p = participants[i];
                    var appDeliveredBy = applicationDeliveredBy == p.CompanyName;
                    var feePaid = feePaidBy == p.CompanyName;
                    participants[i] = new ApplicationParticipantInfoDto(p.CompanyName, p.OperatorPartner, p.SharePreferred, p.ShareLower, p.ShareUpper, appDeliveredBy, feePaid);
                  }
                }
                    
                // Building ApplicationData starts its prospect search at once.
                var application = new ApplicationData(mapObjId, contentId) {
                  ApplicationId = applicationId,
                  Region = region,
                  Pl = pl,
                  Participants = participants
                };
                // Subscribed after construction, so the loading state that is already true is
                // picked up by the explicit refresh after the loop.
                application.IsLoadingProspects.OnValueChanged += RefreshAnyApplicationLoading;
                
                _applicationsCache.Add(application);
                
              } catch (Exception e) {
                HasError.Value = true;
              }
            }

            // Reorders by the saved priority: a saved [B, A] with a loaded [A, C, B] gives [B, A,
            // C]. Saved ids that are not found are skipped, and applications with no saved
            // position keep their load order at the end.
            if (_priorityPreferences.ApplicationPriority.HasContent()) {
              var original = _applicationsCache.ToArray();
              _applicationsCache.Clear();
              
              foreach (var guid in _priorityPreferences.ApplicationPriority) {
                var application = original.FirstOrDefault(d => d.MapObjectId.ContentId == guid);
                if (application != null) _applicationsCache.Add(application);
              }
              
              var missing = original.Except(_applicationsCache);
              _applicationsCache.AddRange(missing);
            }
            
            Applications.ClearCollection();
            Applications.AddRangeLast(_applicationsCache);
            
            RefreshAnyApplicationLoading();
            // Writes the resulting order into the preferences without raising OnPriorityApplied,
            // since this is the initial load and not a change.
            RefreshPriorityPreferences(savePreferences: false);
          
          } catch (Exception e) {
            HasError.Value = true;
          }
        } else {
          HasError.Value = true;
        }

        // Reached after a success, a caught failure or a failed response alike.
        _isLoadingApplications.Value = false;
      });
    }

    private void RefreshPriorityPreferences() => RefreshPriorityPreferences(savePreferences: true);
    
    /// <summary>
    /// An empty list leaves the saved order untouched, so a failed or empty load does not erase it.
    /// Otherwise the preferences array is replaced with the current ContentId order.
    /// </summary>
    private void RefreshPriorityPreferences(bool savePreferences) {
      if (Applications.Count == 0) return;
      _priorityPreferences.ApplicationPriority = Applications.Select(a => a.MapObjectId.ContentId).ToArray();
      
      if (savePreferences) OnPriorityApplied?.Invoke();
    }
    
    /// <summary>
    /// Missing keys and null values both give an empty string.
    /// </summary>
    private static string GetOrEmpty(Dictionary<string, object> jsonData, string key) => 
      jsonData.TryGetValue(key, out var o) ? o?.ToString() ?? string.Empty : string.Empty;

    /// <summary>
    /// Only the public flags lose their listeners. Each application disposes its map object and
    /// prospects before the list is cleared.
    /// </summary>
    public void Dispose() {
      IsLoading.RemoveAllListeners();
      HasError.RemoveAllListeners();
      if (Applications != null)
        foreach (var application in Applications) application.Dispose();
      Applications?.ClearCollection();
    }
    
    /// <summary>
    /// One application and its prospects. Prospects start loading in the constructor, so
    /// IsLoadingProspects is true from construction until the response arrives.
    /// </summary>
    public class ApplicationData : IDisposable {
      public readonly MapObjectIdentifier MapObjectId;
      /// <summary>
      /// Set from ReferenceContentId, the same Guid as MapObjectId.ContentId. It is the key for the
      /// prospect search.
      /// </summary>
      public readonly Guid LicenceReferenceId;
      
      // Editable
      public ApplicationParticipantInfoDto[] Participants { get; internal set; }
      /// <summary>
      /// Set by the preview row from its position on screen.
      /// </summary>
      public int Priority;
      public string ApplicationId;
      public string Region;
      public string Pl;
      
      public ProspectData[] Prospects { get; private set; }
      public bool HasProspects => Prospects.HasContent();
      /// <summary>
      /// Static scratch buffer shared by all applications. ToArray copies it into Prospects, so
      /// each application gets its own array.
      /// </summary>
      private static readonly List<ProspectData> _prospectDataCache = new();
      public readonly BoolWatchable IsLoadingProspects = new();
      public readonly BoolWatchable HasProspectsError = new();
    
      public ApplicationData(MapObjectIdentifier mapObjectId, Guid licenceReferenceId) {
        MapObjectId = mapObjectId;
        LicenceReferenceId = licenceReferenceId;
        LoadProspects();
      }

      private void LoadProspects() {
        IsLoadingProspects.Value = true;
        
        var filter = new List<QueryParameterDto> {
          new("AND", "ContentType", "=", "ProspectRaw"),
          new("AND", "LicenceRef.ContentId", "=", LicenceReferenceId),
        };

        var searchFilter = new SearchFilterDto(new List<string> 
          { "Name", "ContentId", "ProspectType", "ReferenceContentId", "Case" }, filter.ToArray());

        SessionManager.Instance.WebClient.Search(searchFilter, (req, res) => {
          if (res.IsNonNullAndSuccess()) {
            var jsonObjectArray = res.GetDataModelResultAsJsonObjectArray();

            // Clear
            _prospectDataCache.Clear();

            foreach (var obj in jsonObjectArray) {
              try {
                var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(obj.ToString());

                var name = jsonData["Name"].ToString();
                var contentId = Guid.Parse(jsonData["ReferenceContentId"].ToString());
                // The prospect type is parsed from text, with P50 passed to ParseEnum as the
                // default.
                var type = jsonData["ProspectType"].ToString().ParseEnum(ProspectType.P50);

                var mapObjId = new MapObjectIdentifier(name, contentId, "Prospect", DataType.Prospect);
                var prospectData = new ProspectData(mapObjId, type);

                _prospectDataCache.Add(prospectData);
              } catch (Exception e) {
                // A bad item flags the error, but the other prospects are still kept.
                HasProspectsError.Value = true;
              }
            }

            // Assigned before IsLoadingProspects goes false, so listeners reacting to that change
            // already see the new array. A failed response leaves the previous Prospects
            // unchanged.
            Prospects = _prospectDataCache.ToArray();
          } else {
            HasProspectsError.Value = true;
          }
          
          IsLoadingProspects.Value = false;
        });
      }

      public void Dispose() {
        MapObjectId?.Dispose();
        if (Prospects != null) 
          foreach (var prospect in Prospects) prospect?.Dispose();
        Prospects = null;
      }
    }

    /// <summary>
    /// A prospect's map object and type. Disposing it disposes the map object.
    /// </summary>
    public class ProspectData : IDisposable {
      public readonly MapObjectIdentifier MapObjectId;
      public readonly ProspectType Type;

      public ProspectData(MapObjectIdentifier mapObjectId, ProspectType type) {
        MapObjectId = mapObjectId;
        Type = type;
      }
      
      public void Dispose() {
        MapObjectId?.Dispose();
      }
    }
  }
}
