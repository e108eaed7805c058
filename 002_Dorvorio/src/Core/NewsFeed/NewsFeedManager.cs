/*
 * Builds a single news list from a fixed set of RSS feeds when the object is constructed, then
 * serves views of it. The constructor reads every feed, turns each item into a NewsItemData tagged
 * with a short source key derived from the feed's host, sorts the whole list newest first and
 * copies it into a second list. The full list stays as loaded, while the copy is what callers see
 * and what ToggleFeedSource adds to or removes from by source key. GetAllNewsItems and
 * ToggleFeedSource return that copy itself, so later toggles change lists that callers already
 * hold.
 */
using EGIS.ShapeFileLib;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dorvorio.Core.Managers;



namespace Dorvorio.Core.NewsFeed
{
    public class NewsFeedManager : INewsFeedManager
    {
        /// <summary>
        /// Key is the feed address to read; value is the logo address stored as logoUrl on every
        /// item from that feed.
        /// </summary>
        Dictionary<string, string> feedSources = new Dictionary<string, string>() {
            { "https://www.ogj.com/__rss/website-scheduled-content.xml?input=%7B%22sectionAlias%22%3A%22exploration-development%22%7D", "https://clearsign.com/wp-content/uploads/2019/04/BlogImages_OilandGasJournal.jpg" },
            { "https://www.ogj.com/__rss/website-scheduled-content.xml?input=%7B%22sectionAlias%22%3A%22drilling-production%22%7D", "https://clearsign.com/wp-content/uploads/2019/04/BlogImages_OilandGasJournal.jpg" },
            { "https://www.ogj.com/__rss/website-scheduled-content.xml?input=%7B%22sectionAlias%22%3A%22energy-transition%22%7D", "https://clearsign.com/wp-content/uploads/2019/04/BlogImages_OilandGasJournal.jpg" },
            { "https://www.sodir.no/en/whats-new/news/rss/exploration-drilling-results/", "https://media.licdn.com/dms/image/D4D0BAQFn166oay5jlw/company-logo_200_200/0/1698911691318/the_norwegian_petroleum_directorate_logo?e=2147483647&v=beta&t=FPliiIf_qBvv17AqC3MoM9Zz8r5FBdgBAEjXVpqNM60" },
            { "https://www.sodir.no/en/whats-new/news/rss/drilling-permits/", "https://media.licdn.com/dms/image/D4D0BAQFn166oay5jlw/company-logo_200_200/0/1698911691318/the_norwegian_petroleum_directorate_logo?e=2147483647&v=beta&t=FPliiIf_qBvv17AqC3MoM9Zz8r5FBdgBAEjXVpqNM60" },
            { "https://www.sodir.no/en/whats-new/news/rss/production-figures/", "https://media.licdn.com/dms/image/D4D0BAQFn166oay5jlw/company-logo_200_200/0/1698911691318/the_norwegian_petroleum_directorate_logo?e=2147483647&v=beta&t=FPliiIf_qBvv17AqC3MoM9Zz8r5FBdgBAEjXVpqNM60" },
            { "https://www.sodir.no/en/whats-new/news/rss/general-news/", "https://media.licdn.com/dms/image/D4D0BAQFn166oay5jlw/company-logo_200_200/0/1698911691318/the_norwegian_petroleum_directorate_logo?e=2147483647&v=beta&t=FPliiIf_qBvv17AqC3MoM9Zz8r5FBdgBAEjXVpqNM60" },
            { "https://geoexpro.com/feed/", "https://geoexpro.com/wp-content/uploads/2022/12/GeoExPro_logo-colors-2022_greensand-LinkedIn-400-350.png" },
            { "https://ws.finansavisen.no/api/articles.rss?category=Energi", "https://pbs.twimg.com/profile_images/1097452943824093184/wF900cem_400x400.png" }
        };

        /// <summary>
        /// Maps the short source key built in the constructor to the name shown to users; the keys
        /// must match what the host-stripping produces, or the name comes out empty.
        /// </summary>
        Dictionary<string, string> sourcesName = new Dictionary<string, string>() { { "ogj", "Oil & Gas Journal" }, { "sodir", "Norwegian Offshore Directorate" }, { "geoexpro", "GeoExpro" }, { "finansavisen", "Finansavisen" } };

        /// <summary>
        /// Returned by reference from LogosDictionary, so every caller works with this same
        /// dictionary instance.
        /// </summary>
        private Dictionary<string, Texture2D> _dictionarylogosTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Full, unfiltered list, filled once in the constructor; toggling sources only reads from
        /// it.
        /// </summary>
        private List<NewsItemData> ListNewsItems = new List<NewsItemData>();
        /// <summary>
        /// Visible subset that ToggleFeedSource edits; it starts as a full copy of the master list.
        /// </summary>
        private List<NewsItemData> currentListNewsItems = new List<NewsItemData>();

        public NewsFeedManager()
        {
            foreach (KeyValuePair<string, string> keyValuePair in feedSources)
            {
                ModernProgramming.RSSReader reader = new ModernProgramming.RSSReader(keyValuePair.Key);
                var uri = new Uri(keyValuePair.Key);
                string source = uri.Host.Replace("www.", "").Replace(".com", "").Replace("ws.", "").Replace(".no", "");
                foreach (ModernProgramming.RSSReader.item item in reader.GetRSSItems())
                {
                    string title = item.title;
                    string sourceName;
                    // When the key is not in sourcesName, sourceName stays null and concatenation
                    // treats it as empty, giving text ending in "for ".
                    sourcesName.TryGetValue(source, out sourceName);
                    string publishedBy = "Published by " + item.creator + " for " + sourceName;
                    string image = "";
                    // Items with no creator replace the text above so that it does not contain an
                    // empty author.
                    if (item.creator == null)
                    {
                        publishedBy = "Published for " + sourceName;
                    }
                    if (item.imageUrl != null)
                    {
                        image = item.imageUrl;
                    }
                    // The lazy pattern removes each tag separately, so "<p>Hi <b>there</b></p>"
                    // becomes "Hi there"; HTML entities are left as they are.
                    string description = item.description != null ? Regex.Replace(item.description, "<.*?>", string.Empty) : "";
                    ListNewsItems.Add(new NewsItemData
                    {
                        logo = null,
                        title = title,
                        publishedBy = publishedBy,
                        contentDescription = description,
                        contentDate = item.pubDate,
                        imageUrl = image,
                        logoUrl = keyValuePair.Value,
                        feedSource = source,
                        link = item.link
                    });
                }
            }

            // Comparing item2 with item1 reverses the usual order, so a date of the 5th sorts
            // before one of the 3rd, putting the newest item first.
            ListNewsItems.Sort(delegate (NewsItemData item1, NewsItemData item2)
            {
                return DateTime.Compare(DateTime.Parse(item2.contentDate), DateTime.Parse(item1.contentDate));
            });

            // A separate list, so removing a source from the visible items never removes it from
            // the master list.
            currentListNewsItems = new List<NewsItemData>(ListNewsItems);
        }

        public Dictionary<string, Texture2D> LogosDictionary()
        {
            return _dictionarylogosTextures;
        }

        #region INewsFeedManager

        public void LoadNewsItemsFromFile(string source)
        {
            throw new System.NotImplementedException();
        }

        public void SaveNewsItemsData(string destination)
        {
            throw new System.NotImplementedException();
        }

        public void AddNewsItem(NewsItemData newsItem)
        {
            throw new System.NotImplementedException();
        }

        public string[] AvailableNewsItemProperties { get; }
        public int GetNumberOfNewsItems()
        {
            throw new System.NotImplementedException();
        }

        public NewsItemData GetNewsItem(int index)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Searches the master list, so the result ignores which sources are currently toggled off.
        /// </summary>
        public List<NewsItemData> GetNewsItemsBySource(string source)
        {
            return ListNewsItems.FindAll(delegate (NewsItemData item)
            {
                return item.feedSource == source;
            });
        }

        public List<NewsItemData> ToggleFeedSource(string source, bool show)
        {
            // Adds only master items of this source that are not already visible, so showing a
            // source twice does not create duplicates.
            if (show)
            {
                currentListNewsItems.AddRange(ListNewsItems.FindAll(delegate (NewsItemData item)
                {
                    return item.feedSource == source && !currentListNewsItems.Contains(item);
                }));
            }
            else
            {
                // Hiding removes every visible item with this source key, whatever its date.
                currentListNewsItems.RemoveAll(delegate (NewsItemData item)
                {
                    return item.feedSource == source;
                });
            }

            // Needed because AddRange appends at the end; re-sorting puts restored items back in
            // newest-first order.
            currentListNewsItems.Sort(delegate (NewsItemData item1, NewsItemData item2)
            {
                return DateTime.Compare(DateTime.Parse(item2.contentDate), DateTime.Parse(item1.contentDate));
            });

            // Returns the live visible list rather than a copy.
            return currentListNewsItems;
        }

        public List<NewsItemData> GetAllNewsItems()
        {
            // The same live list that toggles edit, so changes a caller makes to it affect this
            // manager's state.
            return currentListNewsItems;
        }

        public List<NewsItemData> SortItemsByDate()
        {
            throw new System.NotImplementedException();
        }

        public List<NewsItemData> GetAllItemsByProvider(params string[] providers)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
