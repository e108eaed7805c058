/*
 * Dockable layers panel split into two stacked sections: the painted layer controllers and a
 * collapsible quick loader that lists loadable data sources. InitPanel instantiates the content
 * and hooks resizing and theming. It waits for SceneInitBase's initialization callback before it
 * sets up the layers and the loader. Opening the loader drawer refreshes its data sources and
 * animates the split so the layers take the top 30% and the loader the bottom 70%. Closing it
 * shrinks the loader to a 26-unit strip at the bottom. Unloading any data source rebuilds the
 * loader with fresh settings.
 */
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using DG.Tweening;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel
{
    public class LayersPanel : UiPanel
    {
        #region Main Init

        private LayersPanelContent _content;

        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Layers;
        protected override string InitialPanelName => "Layers";
        public override bool DestroyOnClose => false;

        protected override RectTransform ClosingTarget =>
            UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");

        public override IndividualLayoutSetting SavedIndividualOpenSetting =>
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Layers;

        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Layers = GetIndividualLayoutSetting();
        }

        public override UiPanel InitPanel()
        {
            _content = Instantiate(UiManager.Instance.UiContainer.Panels.LayersPanelContentPrefab);
            InitUiPanel(_content.RectTr());

            // Setup that reads LayerManager and the data sources is deferred to
            // SceneInitBase.CallOnInitialized, so the layer controllers and the loader stay empty
            // until that callback runs.
            SceneInitBase.CallOnInitialized(() =>
            {
                _content.LayerControllerLayout.Init(LayerManager.Instance.OrderedMainLayers);
                LayersLayout.Settings settings = new LayersLayout.Settings
                {
                    ShowFavourite = true,
                    ShowOptions = true,
                    ShowLoading = true,
                };
                // Only data sources for which CanLoad returns true are listed.
                settings.DataSourceFilter = d => d.CanLoad();
                
                _content.QuickLoaderDrawer.Init("Load more", _content.QuickLoaderLayout.RectTr);
                _content.QuickLoaderLayout.SetSelectionType(SelectionType.None);
                _content.QuickLoaderLayout.Init(settings);
                // Each opening of the drawer rebuilds the data source list, and every open-state
                // change animates the split again.
                _content.QuickLoaderDrawer.IsOpen.OnTrue += _content.QuickLoaderLayout.RefreshDataSourceCollection;
                _content.QuickLoaderDrawer.IsOpen.OnValueChanged += RefreshLoadSectionExpanded;
                // Applies the starting split immediately instead of waiting for the first
                // open-state change.
                RefreshLoadSectionExpanded();
            
                // Static event subscription: any data unload rebuilds the loader through
                // RefreshQuickLoad.
                DataSource.OnAnyDataUnloaded += RefreshQuickLoad;
            });
            
            // Zeroes the background's top-right offset so it reaches the corner of its anchors.
            _content.ControllerBg.RectTr().offsetMax = new Vector2(0, 0);

            // Both layouts decide narrow mode from their own width, so they re-check it on every
            // panel resize.
            OnResized += () =>
            {
                _content.LayerControllerLayout.RefreshIsNarrowLayout();
                _content.QuickLoaderLayout.RefreshIsNarrowLayout();
            };
            
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        #endregion

        #region Styling

        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);
            // Layer controllers are styled one by one, because LayersPanelContent.SetTheme covers
            // only the container's own elements.
            foreach (LayerController controller in _content.LayerControllerLayout.LayoutUiItems)
            {
                controller.SetTheme(style);
            }
        }
        #endregion

        #region QuickLoad

        private void RefreshQuickLoad()
        {
            RefreshQuickLoad(DataManager.Instance.DataSources);
        }

        private void RefreshQuickLoad(IEnumerable<DataSource> allDataSources)
        {
            // Rebuilds the loader with the same flags as InitPanel, and also sets
            // ShowCreateDrawers to false.
            _content.QuickLoaderLayout.Init(new LayersLayout.Settings()
            {
                ShowFavourite = true,
                ShowOptions = true,
                ShowLoading = true,
                ShowCreateDrawers = false,
                DataSourceFilter = d => d.CanLoad()
            });
        }

        private void RefreshLoadSectionExpanded()
        {
            bool expand = _content.QuickLoaderDrawer.IsOpen;
            SetLoadSectionExpanded(expand);
        }

        private void SetLoadSectionExpanded(bool expanded)
        {
            const float paintSpaceRatio = 0.7f;
            const float bottom = 4f;
            // A closed loader keeps a 26-unit strip; an open loader relies on the anchors alone.
            float loadingSpace = expanded ? 0 : 26;
            // Both anchors tween over 0.2 seconds, and the offsets are set again on every tween
            // update so they hold while the anchors move.
            _content.PaintContentOuter.DOAnchorMin(new Vector2(0, expanded ? paintSpaceRatio : 0), 0.2f)
                .OnUpdate(() =>
                {
                    // Closed: the y offset is 4 + 4 + 26 = 34, which leaves room for the loader
                    // strip below. Open: the y offset is 2.
                    _content.PaintContentOuter.SetOffset(new Vector2(0, expanded ? 2 : bottom + 4 + loadingSpace));
                });
            _content.LoadContentOuter.DOAnchorMax(new Vector2(1, expanded ? paintSpaceRatio : 0), 0.2f)
                .OnUpdate(() =>
                {
                    if (expanded)
                    {
                        // Open: the loader spans from its 0.7 anchor down to 4 above the bottom,
                        // and the drawer stretches to fill it with no inset.
                        _content.LoadContentOuter.SetOffsetMinY(bottom);
                        _content.LoadContentOuter.SetOffsetMaxY(-2);
                        _content.QuickLoaderDrawer.RectTr.Stretch();
                        _content.QuickLoaderDrawer.RectTr.SetOffsetMinY(0f);
                        _content.QuickLoaderDrawer.RectTr.SetOffsetMaxY(0f);

                    }
                    else
                    {
                        // Closed: the loader is a strip 26 high placed 4 above the bottom, and the
                        // drawer is pinned to the bottom at a height of 24.
                        _content.LoadContentOuter.SetDeltaHeight(loadingSpace);
                        _content.LoadContentOuter.anchoredPosition = Vector2.up * bottom;
                        _content.QuickLoaderDrawer.RectTr.SetAnchorAlignment(Alignment.Bottom, true, true);
                        _content.QuickLoaderDrawer.RectTr.SetDeltaHeight(24f);
                    }
                });
        }

        #endregion
    }
}
