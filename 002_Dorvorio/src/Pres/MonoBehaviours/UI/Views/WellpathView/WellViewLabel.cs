/*
 * Shows one well as a compact card with name, info, plot and remove buttons, and expands on hover
 * to list the kinds of plottable data the well holds. InitOptionsPopup stores popups and plot
 * lookups in static fields shared by every card, then Init binds a WellpathViewer and subscribes
 * to its loading, progress and plot-source events. Those events schedule Refresh, which rebuilds
 * pooled labels and the expanded height before re-applying size. The plot button opens a source
 * popup whose choices reach OnAddPlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class WellViewLabel : MonoBehaviour
    {
        [SerializeField] private HoverActionController _specsHoverController;
        [SerializeField] private Image _bg;
        [SerializeField] private Button _infoPanelButton;
        [SerializeField] private TMP_Text _nameLabel;
        [SerializeField] private Button _plotButton;
        [SerializeField] private Button _removeButton;
        [Space]
        [SerializeField] private RectTransform _plottablesLayout;
        [SerializeField] private TMP_Text _plottablesHeader;
        [SerializeField] private FadeableElement _plottablesFader;
        [Space]
        [SerializeField] private Image[] _borders;
        [SerializeField] private UIManagerProgressBarLoop _loopingLoadingBar;
        [SerializeField] private ProgressBar _loadingBar;
        
        [Header("Sprites")]
        [SerializeField] private Sprite _norskOljeOgGassLogo, _npdLogo, _diskosLogo, _belnezaLogo;
        [Header("Prefabs")]
        [SerializeField] private TMP_Text _dataItemPrefab;

        /// <summary>
        /// Pool of data-item labels: items are instantiated under the plottables layout, and
        /// returning one to the pool deactivates it. It is created once, on the first Init.
        /// </summary>
        private Pool<TMP_Text> _dataItemPool;
        private readonly List<TMP_Text> _activeDataItems = new();
        
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        private RectTransform _rectTr;

        private WellpathViewer _well;

        /// <summary>
        /// Set by the hover controller; Init hooks its OnChanged to SetExpanded, so hovering opens
        /// the card and leaving closes it.
        /// </summary>
        public readonly BoolWatchable IsHovered = new();

        /// <summary>
        /// False while the well is loading or when it has nothing to plot; it hides the plot button
        /// and narrows the card.
        /// </summary>
        private bool CanPlot => !_well.IsLoading.Value && _well.HasPlottableData;

        private readonly float _baseWidth = 100, _graphButtonExtraWidth = 16;
        private readonly float _closedHeight = 26;
        /// <summary>
        /// Recomputed in Refresh from the number of data labels; it starts equal to the closed
        /// height, so expanding before the first Refresh changes nothing.
        /// </summary>
        private float _expandedHeight = 26;

        /// <summary>
        /// Example: while loading, the width is 100; once plottable data is present, it is 100 + 16
        /// = 116, making room for the plot button.
        /// </summary>
        private float Width
        {
            get
            {
                if (!CanPlot)
                {
                    return _baseWidth;
                }

                return _baseWidth + _graphButtonExtraWidth;
            }
        }

        private PlotType _previousPlotType;
        /// <summary>
        /// Passed to whichever source popup is opened as its OnSourceSelected, so the chosen plot
        /// type and source come back through this card. Clear removes it.
        /// </summary>
        public Action<PlotType, PlotSource> OnAddPlot;

        public Action OnRemove;

        /// <summary>
        /// Static, so every label shares the same popups and lookups, and each call to
        /// InitOptionsPopup replaces them for all labels.
        /// </summary>
        private static PlotDataSourcePopup _plotDataSourcePopup;
        private static CuttingsPlotSourcePopup _rwiPlotSourcePopup;
        private static GenericPlotSourcePopup _sourcesPopup;

        private static Func<WellpathViewer, Dictionary<WellpathViewer, LogGraphModel[]>> _getAllCurrentBarPlots;
        private static Func<WellpathViewer, Dictionary<WellpathViewer, ScatterPlotModel[]>> _getAllCurrentScatterPlots;
        private static Func<WellpathViewer, Dictionary<WellpathViewer, PieChartModel[]>> _getAllCurrentPiePlots;

        /// <summary>
        /// Besides storing the shared popups and lookups, it registers ShowDataSourcePopup on the
        /// plot button's EventTrigger through the data-source popup. It returns itself for
        /// chaining.
        /// </summary>
        public WellViewLabel InitOptionsPopup(
            PlotDataSourcePopup dataSourcePopup, 
            CuttingsPlotSourcePopup cuttingsPlotSourcePopup, 
            GenericPlotSourcePopup optionsPopup,
            Func<WellpathViewer, Dictionary<WellpathViewer, LogGraphModel[]>> getAllCurrentPlots,
            Func<WellpathViewer, Dictionary<WellpathViewer, ScatterPlotModel[]>> getAllCurrentScatterPlots,
            Func<WellpathViewer, Dictionary<WellpathViewer, PieChartModel[]>> getAllCurrentPiePlots
            )
        {
            _plotDataSourcePopup = dataSourcePopup;
            _rwiPlotSourcePopup = cuttingsPlotSourcePopup;
            _sourcesPopup = optionsPopup;
            _getAllCurrentBarPlots = getAllCurrentPlots;
            _getAllCurrentScatterPlots = getAllCurrentScatterPlots;
            _getAllCurrentPiePlots = getAllCurrentPiePlots;

            var eventTrigger = _plotButton.GetComponent<EventTrigger>();

            dataSourcePopup.AddTrigger(eventTrigger, ShowDataSourcePopup);
            return this;
        }
        
        /// <summary>
        /// Static scratch list reused by every label. It is cleared on each open, and ToArray hands
        /// the popup its own copy.
        /// </summary>
        private static readonly List<PlotDataSourceModel> _plotDataSourceCache = new();
        
        /// <summary>
        /// Builds the popup entries in a fixed order: a header, a cuttings entry when Lanmedex data
        /// is plottable, one entry per named data source with its logo, then the
        /// copy-from-other-wells entries.
        /// </summary>
        private void ShowDataSourcePopup()
        {
            _plotDataSourceCache.Clear();
            _plotDataSourceCache.Add(new PlotDataSourceModel("Plot from source"));

            if (_well.HasPlottableLanmedexData)
            {
                _plotDataSourceCache.Add(new PlotDataSourceModel(
                    _norskOljeOgGassLogo, 
                    "Cuttings", 
                    () => _rwiPlotSourcePopup,
                    ShowRwiPlotOptions) { LogoScale = 1.2f });
            }
            
            foreach (string source in _well.SourcedPlotSources.Keys)
            {
                var logoAndScale = TryGetLogoAndScale(source);
                // The callback keeps this iteration's source name, so picking the entry opens the
                // sources popup for that source only.
                _plotDataSourceCache.Add(new PlotDataSourceModel(logoAndScale.logo, source, () => _sourcesPopup, _ => ShowSources(source))
                {
                    LogoScale = logoAndScale.logoScale
                });                
            }

            _plotDataSourceCache.AddRange(CollectCopyOtherPlotsPlaceholders());
            
            _plotDataSourcePopup.Init(_plotDataSourceCache.ToArray());
        }

        /// <summary>
        /// Lazy sequence covering the bar, scatter and pie kinds in turn. A kind gets a header only
        /// when its arrays hold at least one plot in total, then one entry per well with a
        /// non-empty array. Example: well A has 1 bar plot and B has 3, giving "Copy bar plots",
        /// "A: 1 bar plot" and "B: 3 bar plots". Choosing an entry adds that well's plots to this
        /// label's well.
        /// </summary>
        private IEnumerable<PlotDataSourceModel> CollectCopyOtherPlotsPlaceholders()
        {
            var barPlots = _getAllCurrentBarPlots.Invoke(_well);
            
            if (barPlots.Values.Select(p => p.Length).Sum() > 0)
            {
                yield return new PlotDataSourceModel("Copy bar plots");
                
                foreach (var pair in barPlots)
                {
                    var well = pair.Key;
                    var plots = pair.Value;

                    if (plots.HasContent())
                    {
                        string s = plots.Length == 1 ? "plot" : "plots";
                        yield return new PlotDataSourceModel(
                            null, 
                            $"{well}: \n{plots.Length} bar {s}", 
                            () => UiManager.Instance.Canvases.MainCanvas.WellViewScreenOverlay.AddBarPlots(_well, plots)
                            );
                    }
                }
                
            }

            var scatterPlots = _getAllCurrentScatterPlots(_well);
            
            if (scatterPlots.Values.Select(p => p.Length).Sum() > 0)
            {
                yield return new PlotDataSourceModel("Copy scatter plots");
                
                foreach (var pair in scatterPlots)
                {
                    var well = pair.Key;
                    var plots = pair.Value;

                    if (plots.HasContent())
                    {
                        string s = plots.Length == 1 ? "plot" : "plots";
                        yield return new PlotDataSourceModel(
                            null, 
                            $"{well}: \n{plots.Length} scatter {s}", 
                            () => UiManager.Instance.Canvases.MainCanvas.WellViewScreenOverlay.AddScatterPlots(_well, plots, true)
                            );
                    }
                }                
            }
            
            var pieCharts = _getAllCurrentPiePlots(_well);
            
            if (pieCharts.Values.Select(p => p.Length).Sum() > 0)
            {
                yield return new PlotDataSourceModel("Copy pie plots");
                
                foreach (var pair in pieCharts)
                {
                    var well = pair.Key;
                    var plots = pair.Value;

                    if (plots.HasContent())
                    {
                        string s = plots.Length == 1 ? "plot" : "plots";
                        yield return new PlotDataSourceModel(
                            null, 
                            $"{well}: \n{plots.Length} pie {s}", 
                            () => UiManager.Instance.Canvases.MainCanvas.WellViewScreenOverlay.AddPieCharts(_well, plots, true)
                        );
                    }
                }                
            }
        }

        /// <summary>
        /// Yields a type name for every Lanmedex and sourced plot source, plus a cuttings-photo
        /// line; duplicates are allowed here because Refresh removes them with Distinct.
        /// </summary>
        private IEnumerable<string> CollectPlottablesDataLabels()
        {
            foreach (var plotSource in _well.LanmedexPlotSources)
            {
                yield return plotSource.FileData.Type.Name();
            }

            foreach (var pair in _well.SourcedPlotSources)
            {
                foreach (var plotSource in pair.Value)
                {
                    yield return plotSource.ItemType.Name();
                }
            }

            if (_well.HasCuttingsPhotoStrip)
            {
                yield return "Cuttings photo";
            }
        }
        
        /// <summary>
        /// Hides the generic sources popup first, so only one sub-popup is open at a time.
        /// </summary>
        private void ShowRwiPlotOptions(PopupPanel popup)
        {
            _sourcesPopup.Hide();
            _rwiPlotSourcePopup.SetCreateFromWellLabel(_well, _previousPlotType);

            _rwiPlotSourcePopup.OnSourceSelected = OnAddPlot;
        }

        private void ShowSources(string source)
        {
            // An unknown source name logs the available names and opens nothing.
            if (!_well.SourcedPlotSources.TryGetValue(source, out PlotSource[] sources))
            {
                Debug.LogError($"Can't find plotSources of datasource'{source}'\n" +
                               $"Available datasources: {string.Join(", ", _well.SourcedPlotSources.Keys)}");
                return;
            }
            
            _rwiPlotSourcePopup.Hide();
            _sourcesPopup.PreferredAlignment = Alignment.Right;
            _sourcesPopup.Init(sources, PlotType.Bar, true);
            _sourcesPopup.OnSourceSelected = OnAddPlot;
        }
        
        /// <summary>
        /// Detaches from the previous well before attaching to the new one, so an old well's events
        /// no longer reach this card; passing null only detaches.
        /// </summary>
        private void SubscribeWell(WellpathViewer well)
        {
            if (_well != null)
            {
                _well.IsLoading.OnValueChanged -= RefreshLoadingAndDataUi;
                _well.DownloadProgress.OnValueChanged -= RefreshLoadingProgress;
                _well.OnPlotSourcesChanged -= SetDirty;
            }

            if (well != null)
            {
                well.IsLoading.OnValueChanged += RefreshLoadingAndDataUi;
                well.DownloadProgress.OnValueChanged += RefreshLoadingProgress;
                well.OnPlotSourcesChanged += SetDirty;
            }

            _well = well;
        }

        /// <summary>
        /// One line of a data checklist: a label plus a has or has-not indicator. _hasData is kept
        /// so SetTheme can dim the label to half alpha when the data is missing.
        /// </summary>
        [Serializable]
        public struct DataSpec
        {
            public TMP_Text Label;
            public Image HasIndicator, HasNotIndicator;
            
            private bool _hasData;

            public void Init(string label, bool hasData)
            {
                Label.text = label;
                HasIndicator.gameObject.SetActive(hasData);
                HasNotIndicator.gameObject.SetActive(!hasData);
                _hasData = hasData;
                SetTheme(ApplicationSettings.Theme.UiStyle);
            }

            public void SetTheme(IUiStyle style)
            {
                Label.StyleText();
                Label.color = Label.color.Alpha(_hasData ? 1 : 0.5f);
                HasIndicator.color = style.IconColor;
                HasNotIndicator.color = style.IconColor.Alpha(0.5f);
            }
        }

        /// <summary>
        /// SubscribeWell runs first because every later step reads _well. Button listeners are
        /// removed before being added, so reusing the card does not stack handlers. The card snaps
        /// closed without a tween, Refresh runs at once, and SetDirty schedules another refresh for
        /// the next frame.
        /// </summary>
        public WellViewLabel Init(WellpathViewer well)
        {
            SubscribeWell(well);

            _dataItemPool ??= new Pool<TMP_Text>(
                    () => Instantiate(_dataItemPrefab, _plottablesLayout),
                    _ => { },
                    i => i.gameObject.SetActive(false)
                );
            
            _infoPanelButton.onClick.RemoveAllListeners();
            _infoPanelButton.onClick.AddListener(() =>
            {
                InfoPanel.OpenInfoPanel(well.Wellbore, false);
            });
                        
            _nameLabel.text = well.Wellbore.Name;
            
            _removeButton.onClick.RemoveAllListeners();
            _removeButton.onClick.AddListener(() => OnRemove?.Invoke());
            
            _specsHoverController.Init(() => IsHovered.Value = true, () => IsHovered.Value = false);
            IsHovered.OnChanged += SetExpanded;

            _plottablesFader.HideImmediate();            
            SetExpanded(false, false);
            RefreshLoadingAndDataUi();
            
            SetDirty();

            Refresh();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Defers Refresh to the next frame through the input handler, with an id built from the
        /// wellbore name.
        /// </summary>
        private void SetDirty()
        {
            InputHandler.Instance.CallNextFrameId($"{_well.Wellbore.Name}_label-refresh", Refresh);
        }
        
        /// <summary>
        /// Returns the previous items to the pool, then takes one pooled item for each distinct
        /// label.
        /// </summary>
        private void Refresh()
        {
            _activeDataItems.ReturnToPoolAndClear(_dataItemPool);

            string[] labels = CollectPlottablesDataLabels().Distinct().ToArray();

            foreach (var t in labels)
            {
                var item = _dataItemPool.Get();
                item.text = t;
                _activeDataItems.Add(item);
                
                item.StyleText();
                item.gameObject.SetActive(true);
            }

            bool hasContent = labels.Length > 0;
            
            _plottablesHeader.gameObject.SetActive(labels.Length > 0);
            
            // Moves the remove button to the end of its parent's child order, after any siblings
            // just instantiated.
            _removeButton.RectTr().SetAsLastSibling();
            
            const float plotElementHeight = 16, gap = 8;
            // The layout starts from 26 + 16 + 8 = 50 for the label count with an 18 step, and 20
            // is added when any label exists.
            _expandedHeight = RectTransformExtensions.CalculateLayoutSize(
                                  _closedHeight + plotElementHeight + gap, 0, labels.Length, 18) + 
                              (hasContent ? 20 : 0);

            // Re-applies the loading state and the current expand state, so the new height and
            // width take effect.
            RefreshLoadingAndDataUi();
        }
        
        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiDark;
            
            _infoPanelButton.StyleSelectable(style, DropdownStyle.Regular);
            _nameLabel.StyleText();

            _removeButton.StyleSelectable(style, DropdownStyle.Regular);

            _plotButton.StyleSelectable(style, DropdownStyle.Regular);

            _plottablesHeader.StyleText();
            _plottablesHeader.color = style.UiBlue;

            _activeDataItems.StyleText();
            
            foreach (var t in _borders)
            {
                t.color = style.IconColor.Alpha(0.5f);
            }
            
            _loadingBar.StyleProgressBar(style);
            _loopingLoadingBar.StyleProgressBarSubtile(style);
        }

        private void RefreshLoadingProgress()
        {
            // A total count of 0 gives 0 percent instead of reading Percent.
            int GetPercentage()
            {
                LoadingProgress progress = _well.DownloadProgress.Value;
                return progress.TotalCount == 0
                    ? 0
                    : progress.Percent;
            }

            _loadingBar.currentPercent = GetPercentage();;
        }

        /// <summary>
        /// The looping bar shows while loading, and the plot button only when CanPlot. Calling
        /// SetExpanded with the current state resizes the card because Width depends on CanPlot.
        /// </summary>
        private void RefreshLoadingAndDataUi()
        {
            _loopingLoadingBar.gameObject.SetActive(_well.IsLoading);
            RefreshLoadingProgress();
            _plotButton.gameObject.SetActive(CanPlot);
            
            SetExpanded(_isExpanded);
        }

        private bool _isExpanded;

        private void SetExpanded(bool expanded) => SetExpanded(expanded, true);
        
        /// <summary>
        /// DOKill stops any running size tween so the new one does not compete with it. When
        /// expanding, the fader shows only after the resize completes. When collapsing, it hides
        /// immediately. Without a tween, the duration is 0 and the fader switches instantly. The
        /// remove button is visible only while expanded.
        /// </summary>
        private void SetExpanded(bool expanded, bool tween)
        {
            _isExpanded = expanded;
            
            float t = tween ? 0.2f : 0;
            RectTr.DOKill();
            RectTr.DOSizeDelta(new Vector2(Width, expanded ? _expandedHeight : _closedHeight), t)
                .OnComplete(() =>
                {
                    if (expanded)
                    {
                        if (tween) _plottablesFader.Show();
                        else _plottablesFader.ShowImmediate();
                    }
                });
            
            if (!expanded)
            {
                if (tween)
                    _plottablesFader.Hide();
                else
                    _plottablesFader.HideImmediate();
            }

            _removeButton.gameObject.SetActive(expanded);
        }
        
        /// <summary>
        /// The three known source names map to a logo at 0.8 scale. Any other name logs a message
        /// and returns no logo with scale 0.
        /// </summary>
        public (Sprite logo, float logoScale) TryGetLogoAndScale(string source)
        {
            switch (source)
            {
                case "Norwegian Petroleum Directorate":
                    return (_npdLogo, 0.8f);
                case "Diskos":
                    return (_diskosLogo, 0.8f);
                case "BELNEZA":
                    return (_belnezaLogo, 0.8f);
                default:
                {
                    Debug.Log($"Can't find logo for: {source}");
                    return (null, 0f);
                }
            }
        }

        /// <summary>
        /// Detaches from the well's events and drops the remove and add-plot callbacks. The shared
        /// static popups and the IsHovered subscription are left unchanged.
        /// </summary>
        public void Clear()
        {
            SubscribeWell(null);
            OnRemove = null;
            OnAddPlot = null;
        }
    }
}
