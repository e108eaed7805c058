/*
 * Builds and caches a list of distinct licensee company names taken from licence drawing-data
 * content through a cloud search. Each call starts a new search. A caller gets the cached names at
 * once when some exist; otherwise its callback is queued in a shared delegate that the search
 * response fires once and then clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.NPD.Licences;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class LicenceManager : ILicenceManager
    {
        public static ILicence INVALID_LICENCE = new Licence();
        public static ILicenceTask INVALID_LICENCE_TASK = new LicenceTask();

        public static readonly string AllCompaniesText = "All Companies";

        private ILicenceIo _licenceIo;
        private ILicenceAreaIo _licenceAreaIo;

        private ILicenceLicenceeIo _licenceLicenceeIo;

        private ILicenceTaskIo _licenceTaskIo;

        private IOfferedLicenceAreaIo _offeredLicenceIo;

        private ILicenceDrillStatusIo _licenceDrillStatusIo;
        
        private readonly List<string> _licenseesList = new List<string>();
        /// <summary>
        /// Callbacks waiting for a filled list; += lets several callers wait on one pending search.
        /// </summary>
        private Action<List<string>> _onGotLicensees;

        public void GetLicenseesFromCloud(Action<List<string>> onLoaded)
        {
            // With a cache present, this caller is answered now and is not called again when the
            // refresh below finishes.
            if (_licenseesList.Count > 0)
            {
                onLoaded?.Invoke(_licenseesList.ToList());
            }
            else
            {
                _onGotLicensees += onLoaded;
            }

            // Requests only the Licensees property of NpdLicence items whose file name is the
            // drawing data file.
            SearchFilterDto searchFilter = new SearchFilterDto(new List<string> { "properties.Licensees" },
                new QueryParameterDto[]
                {
                    new QueryParameterDto("AND", "ContentType", "=",
                        "NpdLicence"),
                    new QueryParameterDto("AND", "FileName", "=",
                        FileNameConstants.DrawingDataFileName)
                });

            SessionManager.Instance.WebClient.Search(searchFilter, (request, response) =>
            {
                // Clear before filling again
                _licenseesList.Clear();
                
                if ((response is { IsSuccess: true }))
                {
                    // The wrapper's result is turned back into text and parsed again as an array
                    // of JSON objects, one per matching item.
                    string s = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText).result.ToString();
                    JObject[] allContent = JsonConvert.DeserializeObject<JObject[]>(s);

                    foreach (JObject content in allContent)
                    {
                        List<Dictionary<string, object>> lsis = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(content["Licensees"].ToString());
                        foreach (Dictionary<string, object> lsi in lsis)
                        {
                            string licensee = lsi["CompanyName"].ToString();
                            // Contains keeps the list distinct in order of first appearance: names
                            // A, B, A across items give [A, B].
                            if (!_licenseesList.Contains(licensee))
                                _licenseesList.Add(licensee);
                        }
                        
                    }
                }
                else
                {
                    Debug.LogError($"GetLicenseesFromCloud failed. {response.FormatMessage()}");
                }

                // After a failure the list stays empty from the Clear, so waiting callbacks get an
                // empty list; a copy is passed so callers cannot change the cache, and the reset
                // makes each queued callback run once.
                _onGotLicensees?.Invoke(_licenseesList.ToList());
                _onGotLicensees = null;
            });
        }
    }
}
