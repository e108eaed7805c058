/*
 * Fetches two kinds of stratigraphy data through the session's web client search and passes each
 * parsed list to a caller-supplied callback. Both methods follow one path: build a one-clause
 * filter on content type, send it, then parse the response body twice, first into a wrapper model
 * and then its result into the typed list. Both failure branches report false with a new empty
 * list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API.Filter;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.ChronostratigraphicChart;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.NOD.Lithostratigraphy;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class StratigraphyManager : IStratigraphyManager
    {

        public void GetNodLithoStratigraphy(Action<bool, List<Lithostratigraphy>> callback)
        {
            // A single AND clause matching ContentType to the lithostratigraphy constant; nameof
            // keeps the field name in step with the wrapper model's property.
            var filter =
                new SearchFilterDto(
                    new QueryParameterDto("AND", nameof(GetCosmosItemsAsStringModel.ContentType),
                       "=",
                        ContentTypeConstants.LithostratigraphyData));
            // The outcome reaches the caller only through this lambda, and each invoke uses ?. so
            // a null callback is tolerated.
            SessionManager.Instance.WebClient.Search(filter,
                (req, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        // Items are nested: the body holds a wrapper whose result is turned back
                        // into text with ToString and parsed a second time below.
                        var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                        if (model != null)
                        {
                            // The parsed list is passed through unchanged, so a JSON null result
                            // would reach the caller as true with a null list.
                            var obj = JsonConvert.DeserializeObject<List<Lithostratigraphy>>(model.result.ToString());
                            callback?.Invoke(true, obj);
                        }
                        else
                        {
                            // Reached when the body parses to no model, such as an empty body.
                            callback?.Invoke(false, new List<Lithostratigraphy>());
                        }

                    }
                    else
                    {
                        // Covers a missing response or a non-success status.
                        callback?.Invoke(false, new List<Lithostratigraphy>());
                    }
                });
        }

        /// <summary>
        /// Same flow as the lithostratigraphy call; only the content-type constant and the target
        /// list type differ.
        /// </summary>
        public void GetNodChronoStratigraphy(Action<bool, List<Chronostratigraphy>> callback)
        {
            var filter =
                new SearchFilterDto(
                    new QueryParameterDto("AND", nameof(GetCosmosItemsAsStringModel.ContentType),
                       "=",
                        ContentTypeConstants.ChronostratigraphicChartData));
            SessionManager.Instance.WebClient.Search(filter,
                (req, res) =>
                {
                    if (res.IsNonNullAndSuccess())
                    {
                        var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                        if (model != null)
                        {
                            var obj = JsonConvert.DeserializeObject<List<Chronostratigraphy>>(model.result.ToString());
                            callback?.Invoke(true, obj);
                        }
                        else
                        {
                            callback?.Invoke(false, new List<Chronostratigraphy>());
                        }

                    }
                    else
                    {
                        callback?.Invoke(false, new List<Chronostratigraphy>());
                    }
                });
        }
    }
}
