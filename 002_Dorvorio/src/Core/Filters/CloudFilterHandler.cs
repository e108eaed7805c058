/*
 * Tracks the filter values that have a request in flight and runs the filter action once for each
 * new value. OnGotResults raises OnGotFilterResult and then clears the value from the pending
 * list. The first constructor builds an action that sends the filter's query through the web
 * client and reads a GetFilterResultModel from the response. The second constructor takes a
 * caller's action, which must end by calling OnGotResults; until it does, the value stays pending
 * and repeat calls with it are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.API.Filter;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Newtonsoft.Json;
using Debug = Dorvorio.Debug;

namespace Dorvorio.Core.Filters
{
    public class CloudFilterHandler<TValue>
    {
        public readonly DataType DataType;
        public readonly Guid FilterId;

        /// <summary>
        /// Values here are matched by Contains and Remove through Equals. For BooleanToggle, this
        /// means any two toggles with matching flags count as one pending value.
        /// </summary>
        private readonly List<TValue> _pendingCloudFilters = new List<TValue>();
        public Action<TValue, Guid[], bool> OnGotFilterResult;
        private readonly Action<CloudFilterHandler<TValue>, TValue> _runFilter;

        public bool HasPendingFilters => _pendingCloudFilters.Count > 0;

        public CloudFilterHandler(FilterSpecs filter)
        {
            DataType = filter.DataType;
            FilterId = filter.ContentId;
            _runFilter = (handler, value) =>
            {
                // The query is built from the filter's current state, not from value. The value is
                // only passed back so that listeners can tell which request the results belong to.
                var queryArray = filter.GetFilterQuery(false);
                SessionManager.Instance.WebClient.GenericFilter(queryArray.ToArray(), (request, response) =>
                {
                    if (response != null && response.IsSuccess)
                    {
                        var results = JsonConvert.DeserializeObject<GetFilterResultModel>(response.DataAsText);
                        var resultItems = results.result;
                        // A successful response reports success even if the result array is null.
                        // The log line then shows 0 results.
                        OnGotResults(value, resultItems, true);
                        Debug.Log($"Got {resultItems?.Length ?? 0} results for filter: {filter.Name}, datatype: {DataType}");
                    }
                    else
                    {
                        Debug.LogError($"Search failed: {response.FormatMessage()}");
                        OnGotResults(value, null, false);
                    }
                });
            };
        }

        public CloudFilterHandler(DataType dataType, Guid filterId, System.Action<CloudFilterHandler<TValue>, TValue> runFilter)
        {
            DataType = dataType;
            FilterId = filterId;
            _runFilter = runFilter;
        }

        public void TryRunFilter(TValue value)
        {
            // A value that is already in flight is not sent again, so repeat calls made before the
            // results arrive are dropped.
            if (_pendingCloudFilters.Contains(value))
                return;

            _pendingCloudFilters.Add(value);
            _runFilter(this, value);
        }

        public void OnGotResults(TValue value, Guid[] results, bool success)
        {
            // Listeners run before the value is removed, so HasPendingFilters still counts this
            // value inside the callback.
            OnGotFilterResult?.Invoke(value, results, success);
            _pendingCloudFilters.Remove(value);
        }
    }
}
