/*
 * Lets the user pick a plot source for a bar, scatter or pie plot from a popup of fixed source
 * items wired in the inspector. Callers pass a well to SetCreateFromWellLabel or
 * SetSourcesWithoutPlotType. InitSources stores the well's failed-loading and loading lookups and
 * splits the well's sources into bar, scatter and pie arrays using ScatterPlotValid and
 * PieChartValid. The selector's OnChanged callback is SetPlotType, which shows only the items that
 * GetItemWithSource returns for that type's sources and wires their clicks to OnSourceSelected.
 * InitSources, SetTheme2 and SetPlotType each call InitBase first, so the items and pool are set
 * up before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

public partial class CuttingsPlotSourcePopup : PopupPanel
{
    /// <summary>
    /// Its OnChanged drives SetPlotType, and its SelectedPlotType is read at click time and passed
    /// to OnSourceSelected.
    /// </summary>
    [SerializeField, Space(10)] PlotTypeSelectorUi _plotTypeSelector = default;
    
    [SerializeField, Space] RectTransform _sourcesLayout = default;
    [SerializeField] FadeableElement _sourcesLayoutFader = default;
    [SerializeField, Header("RWI")] PlotSourceItemUi _majorElements = default;
    [SerializeField] PlotSourceItemUi _traceElements = default;
    [SerializeField] PlotSourceItemUi _elementRatios = default;
    [SerializeField, Space] PlotSourceItemUi _groupMinerals;
    [SerializeField] PlotSourceItemUi _detailedMineralList;
    [SerializeField] RectTransform _lithotypesSubContainer;

    [SerializeField] PlotSourceItemUi _mainMineralsByLithoptypes;
    [SerializeField] PlotSourceItemUi _averegeGrainSizeByLithotypes;
    [SerializeField] PlotSourceItemUi _lithotypeNumCut;
    [SerializeField] PlotSourceItemUi _lithotypeCutDiameter;
    [SerializeField] PlotSourceItemUi _lithotypeVolumePercentage;
    [SerializeField] PlotSourceItemUi _gammaRayByLithotypes;
    
    [SerializeField, Space] PlotSourceItemUi _toc = default;
    [SerializeField] PlotSourceItemUi _xrd;
    [SerializeField] PlotSourceItemUi _specCam;
    
    [SerializeField, Header("Other")] RectTransform _otherSourcesLayout = default;
    
    
    [SerializeField, Header("Prefabs")] PlotSourceItemUi _itemPrefab = default;
    [Space] [SerializeField] TMP_Text[] _headerText = default;

    [SerializeField] TMP_Text[] _text = default;
    [SerializeField] Image[] _borders = default;
    
    /// <summary>
    /// Generic items taken from _itemsPool; SetSources returns them all to the pool before each
    /// rebuild.
    /// </summary>
    readonly List<PlotSourceItemUi> _activeGenericItems = new ();
    Pool<PlotSourceItemUi> _itemsPool;

    /// <summary>
    /// Builds a new array on every access; these are the fixed items that SetSources hides and
    /// SetTheme2 styles, not including the pooled generic items.
    /// </summary>
    PlotSourceItemUi[] AllItems => new[]
    {
        _majorElements, 
        _traceElements, 
        _elementRatios, 
        
        _toc,
        _xrd,
        _specCam,

        _groupMinerals,
        _mainMineralsByLithoptypes,
        _detailedMineralList,
        _averegeGrainSizeByLithotypes,
        _lithotypeNumCut,
        _lithotypeCutDiameter,
        _lithotypeVolumePercentage,
        _gammaRayByLithotypes,
    };

    public Action<PlotType, PlotSource> OnSourceSelected;

    /// <summary>
    /// _barSources holds every source of the well; the scatter and pie arrays are filtered subsets
    /// of it.
    /// </summary>
    PlotSource[] _barSources;
    PlotSource[] _scatterSources;
    PlotSource[] _pieSources;

    PlotType _selectedPlotType => _plotTypeSelector.SelectedPlotType;

    /// <summary>
    /// Captured from the well in InitSources and called for each source in SetSources, so
    /// InitSources has to run before sources are shown.
    /// </summary>
    Func<PlotSource, bool> _checkBadSource;
    Func<PlotSource, BoolWatchable> _getIsLoading;

    bool _baseInited;
    
    void InitBase()
    {
        // Guard so the repeated calls from InitSources, SetTheme2 and SetPlotType do this setup
        // only once.
        if (_baseInited) return;
        _baseInited = true;
        
        // Starts with all three plot types enabled; InitSources re-inits the selector from which
        // source arrays have content.
        _plotTypeSelector.Init(true, true, true);
        _plotTypeSelector.OnChanged = SetPlotType;

        // Pooled items are instantiated under _otherSourcesLayout and are only toggled active on
        // get and return, never destroyed here.
        _itemsPool = new Pool<PlotSourceItemUi>(
            create: ()=> Instantiate(_itemPrefab, _otherSourcesLayout).BaseInit(),
            onGet: i=> i.gameObject.SetActive(true),
            onReturn: i=> i.gameObject.SetActive(false)
        );
        
        // Each fixed item gets BaseInit before its PlotType and Label are assigned below.
        foreach (var item in AllItems) item.BaseInit();
        
        _majorElements.PlotType = PlotItemType.MajorElement;
        _majorElements.Label = PlotUtility.Name(PlotItemType.MajorElement);
            
        _traceElements.PlotType = PlotItemType.TraceElement;
        _traceElements.Label = PlotUtility.Name(PlotItemType.TraceElement);

        _elementRatios.PlotType = PlotItemType.RatioElement;
        _elementRatios.Label = PlotUtility.Name(PlotItemType.RatioElement);
        
        _toc.PlotType = PlotItemType.Organic;
        _toc.Label = PlotUtility.Name(PlotItemType.Organic);
        
        _groupMinerals.PlotType = PlotItemType.Mineral;
        // Several items share PlotItemType.Mineral, so they are told apart by literal labels
        // instead of PlotUtility.Name.
        _groupMinerals.Label = "Minerals";

        _detailedMineralList.PlotType = PlotItemType.Mineral;
        _detailedMineralList.Label = "Detailed minerals";
        
        _mainMineralsByLithoptypes.PlotType = PlotItemType.Mineral;
        _mainMineralsByLithoptypes.Label = "Main minerals";
        
        _averegeGrainSizeByLithotypes.PlotType = PlotItemType.Mineral;
        _averegeGrainSizeByLithotypes.Label = "Main minerals grain size";
        
        _lithotypeNumCut.PlotType = PlotItemType.Lithotype;
        _lithotypeNumCut.Label = "Number of cuttings";

        _lithotypeCutDiameter.PlotType = PlotItemType.Lithotype;
        _lithotypeCutDiameter.Label = "Average cuttings size (micron)";
        
        _lithotypeVolumePercentage.PlotType = PlotItemType.Lithotype;
        _lithotypeVolumePercentage.Label = "Cuttings volume (%)";
        
        _gammaRayByLithotypes.PlotType = PlotItemType.Gamma;
        _gammaRayByLithotypes.Label = "Gamma ray";

        _xrd.PlotType = PlotItemType.Mineral;
        _xrd.Label = PlotUtility.Name(PlotItemType.Mineral);

        _specCam.PlotType = PlotItemType.Mineral;
        _specCam.Label = "Minerals";
        // Unlike the other fixed items, the spectral camera item is set non-interactable.
        _specCam.Interactable = false;
    }

    public void SetSourcesWithoutPlotType(WellpathViewer well, PlotType plotType, PlotSource activeSource)
    {
        // Hides the plot-type selector; plotType still chooses which sources are listed.
        InitSources(well, plotType, false);
    }
    
    public void SetCreateFromWellLabel(WellpathViewer well, PlotType defaultPlotType)
    {
        // Shows the plot-type selector with defaultPlotType preselected.
        InitSources(well, defaultPlotType, true);
    }

    void InitSources(WellpathViewer well, PlotType defaultPlotType, bool showPlotTypes)
    {
        InitBase();
        // Kept as delegates so SetSources can ask each source's failed and loading state when its
        // item is shown.
        _checkBadSource = well.LanmedexData.CheckFailedLoading;
        _getIsLoading = well.LanmedexData.GetIsLoading;
        
        _plotTypeSelector.gameObject.SetActive(showPlotTypes);
        // Bar plots accept every source. For example, a RatioElement source stays in _barSources
        // but is dropped from both the scatter and pie arrays.
        _barSources = well.LanmedexPlotSources.ToArray();
            
        _scatterSources = _barSources?
            .Where(ScatterPlotValid)
            .ToArray();
        _pieSources = _barSources?
            .Where(PieChartValid)
            .ToArray();
        
        if (showPlotTypes)
        {
            // Tells the selector which of the three arrays have content.
            _plotTypeSelector.Init(
                _barSources.HasContent(),
                _scatterSources.HasContent(),
                _pieSources.HasContent()
            );
        }

        _plotTypeSelector.SetPlotType(defaultPlotType);       
    }
    
    protected override void SetTheme2(IUiStyle style)
    {
        InitBase();
        SmartPositionOnUpdate = true;
        
        _plotTypeSelector.SetTheme(style);
        
        foreach (var item in AllItems)
        {
            item.SetTheme(style);
        }
        
        _text.StyleTextKeepSize();
        foreach (var header in _headerText)
        {
            header.StyleTextKeepSize();
            header.color = style.UiBlue;
        }

        foreach (var border in _borders)
        {
            border.color = style.IconColor.Alpha(0.5f);
        }
    }

    void SetPlotType(PlotType plotType)
    {
        PlotSource[] GetSources()
        {
            return plotType switch
            {
                PlotType.Bar => _barSources,
                PlotType.Scatter => _scatterSources,
                PlotType.Pie=> _pieSources,
                _=> throw new ArgumentOutOfRangeException(nameof(plotType), plotType, null)
            };
        }

        InitBase();
        // The layout is hidden, rebuilt and then faded in. The inner sources layout is rebuilt
        // before the popup's own RectTr, so the popup size follows the new content before it
        // shows.
        _sourcesLayoutFader.HideImmediate();
            
        SetSources(
            GetSources(), 
            _checkBadSource
        );
            
        LayoutRebuilder.ForceRebuildLayoutImmediate(_sourcesLayout);
        LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        _sourcesLayoutFader.Show();
    }

    void SetSources(
        PlotSource[] sources, 
        Func<PlotSource, bool> checkBadSource
    )
    {
        // Returns the generic items and hides every fixed item. Clearing OnClick keeps a handler
        // from the previous plot type from firing on an item that is reused.
        _activeGenericItems.ReturnToPoolAndClear(_itemsPool);
        foreach (var it in AllItems)
        {
            it.gameObject.SetActive(false);
            it.OnClick = null;
        }

        // With a null array, for example before InitSources has run, every item stays hidden.
        if (sources != null)
        {
            foreach (var source in sources)
            {
                var b = GetItemWithSource(source);
                b.IsBroken = _checkBadSource(source);
                b.IsLoading = _getIsLoading(source);
                b.gameObject.SetActive(true);
                // The lambda captures this loop's source, but the plot type is read when the item
                // is clicked, not when it is wired.
                b.OnClick = () => OnSourceSelected?.Invoke(_selectedPlotType, source);
            }
        }

        // Each header's parent is a section whose child at index 1 holds its items. The section is
        // shown only if at least one of those items is active. For example, if no source maps to
        // an item in a section, the count is 0 and the whole section is hidden.
        foreach (var header in _headerText)
        {
            header.transform.parent.gameObject
                .SetActive(header.transform.parent.GetChild(1).Children().Count(c => c.gameObject.activeSelf) > 0);
        }
        // The container two levels above _groupMinerals is shown only while _groupMinerals itself
        // is active.
        _groupMinerals.transform.parent.parent.gameObject.SetActive(_groupMinerals.gameObject.activeSelf);
        // The parent of _otherSourcesLayout is hidden at the end of every SetSources call.
        _otherSourcesLayout.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scatter plots exclude ratio elements and the lithotype grain-size, cut-number, cut-size and
    /// cut-size-percentage inputs.
    /// </summary>
    public static bool ScatterPlotValid(PlotSource source)
    {
        return 
            source.ItemType != PlotItemType.RatioElement &&
            source.InputType != PlotInputType.GrainSizeByLithotype &&
            source.InputType != PlotInputType.LithotypeByCutNumber &&
            source.InputType != PlotInputType.LithotypeByCutSize &&
            source.InputType != PlotInputType.LithotypeByCutSizePercentage;
    }
    
    /// <summary>
    /// Pie charts exclude gamma, organic, ratio and PorPerm items and single-value, cut-size and
    /// grain-size inputs. For example, LithotypeByCutNumber passes this check but fails
    /// ScatterPlotValid.
    /// </summary>
    public static bool PieChartValid(PlotSource source)
    {
        return 
            source.ItemType != PlotItemType.Gamma &&
            source.ItemType != PlotItemType.Organic &&
            source.ItemType != PlotItemType.RatioElement &&
            source.ItemType != PlotItemType.PorPerm &&
            
            source.InputType != PlotInputType.SingleValue &&
            source.InputType != PlotInputType.LithotypeByCutSize &&
            source.InputType != PlotInputType.GrainSizeByLithotype;
    }
}
