/*
 * Runs a news search whenever the search field finishes editing. It builds a query string, sends a
 * GET to the news search endpoint with the subscription key header, and on a successful reply adds
 * one NewsArticlePrefab to the grid for each article. Each article's thumbnail is fetched by a
 * second request and set as that card's sprite when it arrives. ClearGrid runs before every
 * search, so only the newest results stay on screen.
 */
#pragma warning disable

namespace Dorvorio.Pres.Temp.Bing_News_demo
{
    #region

    using BestHTTP;
    using Dorvorio.Pres.Utils;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    #endregion

    public class BingNewsTest : MonoBehaviour
    {
        #region Public Fields

        /// <summary>
        /// These are set in the Inspector, and Start, RunSearch and ClearGrid use them without null
        /// checks, so all three must be assigned.
        /// </summary>
        public TMP_InputField SearchBar;
        public NewsArticlePrefab NewsPrefab;
        public GridLayoutGroup NewsGrid;

        #endregion

        /// <summary>
        /// Query fragments appended after the base path. Only the first begins with '?', so
        /// QUERY_PARAMETER must come first and every other fragment follows with '&amp;'.
        /// </summary>
        private const string QUERY_PARAMETER = "?q=";
        private const string MKT_PARAMETER = "&mkt=";
        private const string COUNT_PARAMETER = "&count=";
        private const string OFFSET_PARAMETER = "&offset=";
        private const string ORIGINAL_IMG_PARAMETER = "&originalImg=";
        private const string SAFE_SEARCH_PARAMETER = "&safeSearch=";
        private const string SORT_BY_PARAMETER = "&sortBy=";
        private const string TEXT_DECORATIONS_PARAMETER = "&textDecorations=";
        private const string TEXT_FORMAT_PARAMETER = "&textFormat=";
        private const string FRESHNESS_PARAMETER = "&freshness=";

        /// <summary>
        /// Request header that carries the subscription key on every request built here.
        /// </summary>
        private const string SUBSCRIPTION_KEY_HEADER = "Ocp-Apim-Subscription-Key";

        #region Unity Methods

        private void Start()
        {
            // Hooks the search to the field's onEndEdit event, which passes the entered text as
            // the search string.
            SearchBar.onEndEdit.AddListener(RunSearch);
        }

        #endregion

        #region Private Methods

        public void RunSearch(string searchString)
        {
            // Old cards are removed before the request is sent, so a failed search leaves an empty
            // grid rather than stale results.
            ClearGrid();

            try 
            { 
                // Escaping keeps spaces and '&' in the term from breaking the query. For 'oil
                // price' the final string is
                // '?q=oil%20price&mkt=en-WW&count=28&safeSearch=Strict'.
                var strigBuilder = QUERY_PARAMETER + Uri.EscapeDataString(searchString);
                strigBuilder += MKT_PARAMETER + "en-WW";
                // Asks for 28 articles. No offset fragment is added, so every search returns the
                // first page.
                strigBuilder += COUNT_PARAMETER + 28.ToString();
                strigBuilder += SAFE_SEARCH_PARAMETER + "Strict";
                // Send only queues the request, and the reply arrives later in OnGotSearchResult.
                // The catch covers exceptions thrown while building the URI or request, not a
                // request that fails later.
                NewGetHttpRequestWithBasePath(strigBuilder, OnGotSearchResult).Send();
            }
            catch (Exception ex) 
            { 
                Debug.Log(ex.Message); 
            }
        }

        private void OnGotSearchResult(HTTPRequest request, HTTPResponse response)
        {
            List<string> values = new List<string>();

            // A null response means the request ended without a reply, so there are no headers or
            // body to read.
            if (response == null)
            {
                Debug.Log("Error");
                return;
            }

            if (response.Headers.TryGetValue("X-MSEdge-ClientID", out values))
            {
                _clientIdHeader = values.Select(x =>
                {
                    return "X-MSEdge-ClientID";
                }).FirstOrDefault();
            }

            // Nested JSON values stay as JToken objects inside the dictionary, and PrintNews
            // depends on that when it casts 'value'.
            var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.DataAsText);

            if (response.IsSuccess)
            {
                PrintNews(json);
            }
            else
            {
                Debug.Log("Error"); 
            }
        }

        private void PrintNews(Dictionary<string, object> response)
        {
            // 'value' holds the article array. If the reply has no such key, the indexer throws
            // KeyNotFoundException.
            var items = response["value"] as JToken;
            JToken tmp = null;
            // An empty article array runs the loop zero times and leaves the grid empty.
            foreach (var item in items)
            {
                // Each card is parented to the grid, whose layout group places it.
                NewsArticlePrefab prefab = Instantiate(NewsPrefab, NewsGrid.transform);
                prefab.Init
                (
                    item["name"].ToString(),
                    item["url"].ToString(),
                    item["description"].ToString(),
                    GetPublisherString(item["provider"])
                );

                // Get image
                if ((tmp = item["image"]) != null)
                {
                    // Thumbnail requests run concurrently and can finish in any order. Each
                    // callback captures the prefab created in its own iteration, so every image
                    // lands on the right card.
                    NewGetHttpRequestWithoutBasePath(tmp["thumbnail"]["contentUrl"].ToString(), (req, res) =>
                    {
                        // A failed download leaves the card with the image it had in the prefab.
                        if (res.IsSuccess)
                        {
                            var data = res.DataAsTexture2D;
                            prefab.Image.sprite = data.GetSprite();
                        }
                    }).Send();
                }

                // Video details are only written to the log and never shown on the card.
                if ((tmp = item["video"]) != null && tmp["motionThumbnailUrl"] != null)
                {
                    Debug.Log("Title: " + tmp["name"]);
                    Debug.Log("Motion thumbnail: " + tmp["motionThumbnailUrl"]);
                    Debug.Log(string.Format("Motion thumbnail size: {0} (w) x {1} (h)", tmp["thumbnail"]["width"], tmp["thumbnail"]["height"])); 
                }
            }
        }

        /// <summary>
        /// Joins the provider names with ' | '. Providers 'A' and 'B' give 'A | B', a single
        /// provider gives just its name, and no providers give an empty string.
        /// </summary>
        private static string GetPublisherString(JToken publishers)
        {
            string retStr = "";

            bool first = true;

            foreach (var j in publishers)
            {
                if (!first)
                {
                    retStr += " | ";
                }

                retStr += j["name"];
                first = false;
            }

            return retStr;
        }

        private void ClearGrid()
        {
            foreach (Transform child in NewsGrid.transform)
            {
                // Destroy takes effect at the end of the frame, so the loop still visits every
                // child while it removes them.
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// path is appended directly to the endpoint, so it must begin with the '?q=' string that
        /// RunSearch builds.
        /// </summary>
        public HTTPRequest NewGetHttpRequestWithBasePath(string path, OnRequestFinishedDelegate callbackDelegate)
        {
            var request = new HTTPRequest(new Uri(_baseUri + path), HTTPMethods.Get, callbackDelegate);
            request.AddHeader(SUBSCRIPTION_KEY_HEADER, _subscriptionKey);
            return request;
        }

        /// <summary>
        /// Used for thumbnail URLs, which come from the reply as absolute addresses and are used
        /// unchanged.
        /// </summary>
        public HTTPRequest NewGetHttpRequestWithoutBasePath(string fullUrl, OnRequestFinishedDelegate callbackDelegate)
        {
            var request = new HTTPRequest(new Uri(fullUrl), HTTPMethods.Get, callbackDelegate);
            request.AddHeader(SUBSCRIPTION_KEY_HEADER, _subscriptionKey);
            return request;
        }

        private static string _subscriptionKey = "YOUR_BING_SUBSCRIPTION_KEY";
        private static string _baseUri = "https://api.bing.microsoft.com/v7.0/news/search";

        /// <summary>
        /// Static, so every instance of this component shares the value.
        /// </summary>
        private static string _clientIdHeader = null;


        #endregion
    }
}
