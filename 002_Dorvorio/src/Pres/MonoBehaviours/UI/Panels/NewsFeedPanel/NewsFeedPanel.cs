/*
 * A news feed panel that persists while closed. InitPanel builds the content, draws every item
 * from the news feed manager, and wires four source toggles. Each toggle asks the manager to
 * switch its source on or off and redraws the list from the result. Theme changes restyle the
 * content and list. Any layout change, resize or open calls ResizeContent. ResizeContent matches
 * the list width to the header when docked and keeps the news table below the header.
 */
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.NewsFeed;
using Dorvorio.Core.Utils;
using Dorvorio.Models;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using ModernProgramming;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel
{
    public class NewsFeedPanel : UiPanel
    {
        private enum RenderType
        {
            MapObjectList,
            NewsFeed
        }

        private RenderType _renderType;

        private string[][] _rows;
        MapObjectList _listRenderer;

        private int activeTabButtonIndex; // Tracks the active tab button

        RSSReader rss;


        protected override string InitialPanelName => "News feed";
        protected override Vector2 PreferredSize => new Vector2(451f, 460f);
        public override Vector2 MinimumSize => new Vector2(305f, 200f);
        public override bool DestroyOnClose => false;
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.NewsFeed;
        protected override RectTransform ClosingTarget
        {
            get
            {
                // Resolved on each read from the main taskbar's "Windows" menu button.
                return UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");
            }
        }

        public Action<Texture2D> itemLogoTexture;

        private List<GameObject> allNewsItemsInstances = new List<GameObject>();
        int activeItems = 0;
        private Pool<GameObject> newsItemPool;
        static List<NewsItemData> allNewsItems = new List<NewsItemData>();
        /// <summary>
        /// Static, so it is shared by every instance of this panel, and each InitPanel call
        /// overwrites it.
        /// </summary>
        static NewsFeedPanelContent _content;

        public override UiPanel InitPanel()
        {
            _content = Instantiate(UiManager.Instance.UiContainer.Panels.NewsFeedPanelContentPrefab);

            var newsFeedManager = DataManagerFactory.GetNewsFeedManager();

            var scrollRect = _content.TableView.GetComponent<ScrollRect>();
            // This fires on every scroll position change; rebuilding only once velocity reaches
            // zero avoids a layout rebuild on every step of a scroll.
            scrollRect.onValueChanged.AddListener(value =>
            {
                if (scrollRect.velocity == Vector2.zero) // Check if scrolling has stopped
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_content.TableView.GetComponent<RectTransform>());
                }
            });

            // The list is cleared before each redraw so items from the previous source selection
            // are not kept alongside the new result.
            _content.OilAndGasJournalToggle.onValueChanged.AddListener(value =>
            {
                _content.GetComponent<NewsFeedLayout>().ClearList();
                // Each toggle passes its source key and new on/off state; the manager returns the
                // items to draw.
                _content.GetComponent<NewsFeedLayout>().DrawList(newsFeedManager.ToggleFeedSource("ogj", value));
            });
            _content.NorwegianOffshoreToggle.onValueChanged.AddListener(value =>
            {
                _content.GetComponent<NewsFeedLayout>().ClearList();
                _content.GetComponent<NewsFeedLayout>().DrawList(newsFeedManager.ToggleFeedSource("sodir", value));
            });
            _content.GeoExproToggle.onValueChanged.AddListener(value =>
            {
                _content.GetComponent<NewsFeedLayout>().ClearList();
                _content.GetComponent<NewsFeedLayout>().DrawList(newsFeedManager.ToggleFeedSource("geoexpro", value));
            });
            _content.FinansavisenToggle.onValueChanged.AddListener(value =>
            {
                _content.GetComponent<NewsFeedLayout>().ClearList();
                _content.GetComponent<NewsFeedLayout>().DrawList(newsFeedManager.ToggleFeedSource("finansavisen", value));
            });

            InitUiPanel(_content.RectTr());
            Header.SetIcon(ApplicationSettings.Theme.UiStyle.UiIcons.News);

            // A copy of the manager's items is kept in the static list and drawn as the initial
            // feed.
            allNewsItems = new List<NewsItemData>(newsFeedManager.GetAllNewsItems());
            _content.GetComponent<NewsFeedLayout>().DrawList(allNewsItems);

            // Enables auto-sizing of the layout's children.
            _content.FlexVerticalLayout.SetChildrenAuto(true);

            // Removed again in OnDestroy; DestroyOnClose is false, so the subscription stays
            // active while the panel is closed.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            // All three triggers call ResizeContent, so width and table offset follow docking,
            // resizing and reopening.
            UiBlock.OnAnyLayoutChanges += ResizeContent;
            OnResized += ResizeContent;
            OnOpen += ResizeContent;
            return this;
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);
            _content.GetComponent<NewsFeedLayout>().SetTheme(style);
        }

        /// <summary>
        /// Reapplies the theme on enable, since the panel stays alive while hidden and the theme
        /// may have changed meanwhile. The first enable comes before InitPanel has made the content.
        /// </summary>
        private void OnEnable()
        {
            // The null check makes this enable a no-op until content exists.
            if (_content != null)
                SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        private void ResizeContent()
        {
            if (IsDocked)
            {
                // Parent width minus the header's left and right insets (offsetMax.x is minus the
                // right inset), e.g. 451 - 8 - 8 = 435.
                float newWidth = (_content.HeaderRectTransform.parent as RectTransform).rect.width - _content.HeaderRectTransform.offsetMin.x + _content.HeaderRectTransform.offsetMax.x;
                _content.FlexVerticalLayout.MinWidth = newWidth;
            }

            // Skipped if either rect is unassigned in the prefab.
            if (_content.NewsTableRectTransform != null && _content.HeaderRectTransform != null)
            {
                // The table's top edge moves down by the header height, e.g. a 30-unit header
                // gives offsetMax.y = -30; x is kept.
                _content.NewsTableRectTransform.offsetMax = new Vector2(_content.NewsTableRectTransform.offsetMax.x, -_content.HeaderRectTransform.rect.height);
            }
        }
    }
}
