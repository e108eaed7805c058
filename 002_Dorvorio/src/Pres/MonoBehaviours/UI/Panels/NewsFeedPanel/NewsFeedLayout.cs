using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel
{
    /// <summary>
    /// The scrolling list of news items in the news feed panel, one NewsItemPrefab row per item.
    /// </summary>
    public class NewsFeedLayout : AbstractTableViewLayout<NewsItemData, NewsItemPrefab>
    {
        [SerializeField] private float _rowHeight = 160f;

        /// <summary>
        /// Shows the given items, replacing what was shown.
        /// </summary>
        public void DrawList(IEnumerable<NewsItemData> items) => SetLayout(items);

        /// <summary>
        /// Shows no items.
        /// </summary>
        public void ClearList() => ClearLayout();

        /// <summary>
        /// Themes the list and its rows.
        /// </summary>
        public void SetTheme(IUiStyle style) => StyleTableView(style);

        protected override float GetRowHeight(int index) => _rowHeight;
    }
}
