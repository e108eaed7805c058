using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData;
using UnityEngine;

namespace Dorvorio.Core.NewsFeed
{
    /// <summary>
    /// The news feed: its items, sources and their logos.
    /// </summary>
    public interface INewsFeedManager
    {
        List<NewsItemData> GetAllNewsItems();
        Dictionary<string, Texture2D> LogosDictionary();
        List<NewsItemData> ToggleFeedSource(string source, bool show);
    }
}
