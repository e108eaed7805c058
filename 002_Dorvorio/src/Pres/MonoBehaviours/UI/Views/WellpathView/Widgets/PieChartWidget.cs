/*
 * Shows a pie chart of element proportions for one wellbore and plot source, either over all
 * welltops or over one chosen welltop. Each element gets a pooled colored label, and an extra
 * label shows the summed "Other" share. BaseInit wires the pool, layout callbacks and source
 * popup. InitPieChartWidget then binds the well and draws the all-welltops view. UpdateLogSource
 * rebuilds the labels for a source, then SetWelltop recomputes the percentages and redraws the
 * graph. GetSettings and SetSettings save and restore the well, source, welltop and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.WelltopInput;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Startup;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets {
  public class PieChartWidget : UiWidget {
    public WellpathViewer Well { get; private set; }
    public PlotSource PlotSource { get; private set; }
    
    public IWelltop SelectedWelltop => _welltopInput.SelectedWelltop;
    
    /// <summary>
    /// Holds the current source's items minus Balance. DrawLabels creates one _labels entry per
    /// item, and SetWelltop indexes _labels by exactly these items.
    /// </summary>
    IPlotItem[] _availableItems = new IPlotItem[0];
    
    [SerializeField] TMP_Text _label;
    [SerializeField] WMG_GraphRenderer _pieGraph;
    [SerializeField] WelltopInput _welltopInput;
    [SerializeField] FlexVerticalLayout _labelContainer;
    
    [Space]
    [SerializeField] Button _logSourceButton;
    [SerializeField] PlotSourceIndicatorUi _plotSourceIndicatorUi;
    
    [Space]
    [SerializeField] RoundedRect _bgTop;
    [SerializeField] RoundedRect _bg;
    

    
    readonly Dictionary<IPlotItem, ColoredLabel> _labels = new Dictionary<IPlotItem, ColoredLabel>();
    ColoredLabel _othersLabel;
    /// <summary>
    /// The pool is static, so it is shared by every widget, and each BaseInit call replaces it.
    /// </summary>
    static Pool<ColoredLabel> _labelsPool;

    const float Width = 180f;

    PieGraphModel _pieChartModel;

    public PieChartWidget BaseInit(Pool<ColoredLabel> labelsPool,  CuttingsPlotSourcePopup cuttingsPlotSourcePopup) {
      InitBase();
      // When the label container's height changes, its layout is rebuilt and a 0.5 s timer calls
      // DirtyKeepInBounds.
      _labelContainer.OnHeightChanged += _ => {
        LayoutRebuilder.MarkLayoutForRebuild(_labelContainer.RectTr);
        InputHandler.Instance.CallTimer(0.5f, DirtyKeepInBounds);
      };
      
      _labelsPool = labelsPool;
      
      _bgTop.CornerBoxRadius = new RoundedRect.BoxRadius(65);
      _bg.raycastTarget = false;
      _bgTop.raycastTarget = false;
      _pieGraph.RaycastTarget = false;
      _labelContainer.Align = FlexVerticalLayout.FlexLayoutAlignment.Center;
      _labelContainer.Wrap = FlexVerticalLayout.WrapOption.WrapByParentWidth;
      var logSourceTrigger = _logSourceButton.GetComponent<EventTrigger>();
      // Each time the popup opens it lists this widget's sources excluding scatter plots. It also
      // replaces OnSourceSelected, so a choice updates the widget that opened the popup.
      cuttingsPlotSourcePopup.AddTrigger(logSourceTrigger, () => {
        cuttingsPlotSourcePopup.SetSourcesWithoutPlotType(Well, PlotType.Scatter, PlotSource);
        cuttingsPlotSourcePopup.OnSourceSelected = (type, source) => UpdateLogSource(source);
      });

      OnOpen += _labelContainer.SetLayoutDirty;
      OnClose += Clear;
      SetTheme2(ApplicationSettings.Theme.UiStyle);
      return this;
    }

    public void InitPieChartWidget(WellpathViewer well, PlotSource source) {
      Well = well;
      _label.text = well.Wellbore.Name;
      
      var sourceSelection = well.HasWelltopSources;
      _welltopInput.gameObject.SetActive(sourceSelection);
      if (sourceSelection) {
        _welltopInput.InitWithSourceSelection(well.Wellbore, well.WelltopSources.ToArray());
        _welltopInput.OnValueChanged += SetWelltop;
      }
      
      PlotSource = source;
      UpdateLogSource(source);
      // UpdateLogSource already applied the input's welltop, so this call overrides that with
      // null, which means all welltops.
      SetAllWelltops();
    }

    void UpdateLogSource(PlotSource source) {
      PlotSource = source;
      // Only the first value collection from GetAllAvailableItems is used. LINQ First throws if
      // that dictionary is empty.
      var items = Well.GetAllAvailableItems(source).Values
        .First().ToList();
      items.Remove(PeriodicTable.Balance);
      _availableItems = items.ToArray();
      DrawLabels(_availableItems);
      _plotSourceIndicatorUi.SetSource(source);
      SetWelltop(_welltopInput.SelectedWelltop);
    }

    void DrawLabels(IPlotItem[] items) {
      // Earlier item labels are returned to the pool. The Other label is taken from the pool only
      // once and is kept across redraws.
      _labels.Values.ReturnToPool(_labelsPool);
      _labels.Clear();
      
      if (!_othersLabel) {
        _othersLabel = _labelsPool.Get();
        _othersLabel.transform.SetParent(_labelContainer.RectTr);
      }
      
      foreach (var item in items) {
        var label = _labelsPool.Get();
        _labels.Add(item, label);
        label.transform.SetParent(_labelContainer.RectTr);
        label.transform.SetAsLastSibling();
        label.gameObject.SetActive(true);
      }
      
      // Moves the Other label after all item labels so it always sits last.
      _othersLabel.transform.SetAsLastSibling();
      
      _labelContainer.Spacing = Vector2.one*2;
      _labelContainer.SetChildrenAuto(true);
    }
    
    protected override UiWidget InitWidget() {
      return this;
    }

    protected override void SetTheme2(IUiStyle style) {
      _bgTop.fillColor = style.UiMedium;
      _bg.fillColor = style.UiMedium;
      _label.StyleTextKeepSize();
      _pieGraph.SetTheme(style);
      _logSourceButton.StyleSelectable(style, DropdownStyle.Secondary);
      
      _plotSourceIndicatorUi.SetTheme(style);
    }


    void SetAllWelltops() {
      SetWelltop(null);
    }

    /// <summary>
    /// Percentages come from each item's value over the model's total. Labels at 0.1% or below are
    /// hidden and summed into Other, which shows when that sum exceeds 0.001%. For example, with
    /// values 99.95 and 0.05 out of 100, the second item is hidden and the chart shows "Other:
    /// 0.05%".
    /// </summary>
    void SetWelltop(IWelltop welltop) {
      _pieChartModel = Well.GetWelltopPieChartModel(welltop, PlotSource);

      var total = _pieChartModel.Items.Select(i => i.Value).Sum();
      var anyMissing = false;
      var missingSum = 0f;
      foreach (var item in _availableItems) {
        var value = _pieChartModel.Items.FirstOrDefault(it => it.Label.Equals(item.Symbol));

        var percentage = value.Value / total * 100;
        var show = percentage > 0.1f;
        // This indexing throws if the item has no label, so DrawLabels must have run for the
        // current _availableItems.
        _labels[item].gameObject.SetActive(show);
        if (show) {
          _labels[item].Init($"{item.Symbol}: {percentage:0.00}%", item.Color, false);
        }
        else {
          anyMissing = true;
          missingSum += percentage;
        }
      }
      
      var showOtherLabel = anyMissing && missingSum > 0.001f;
      _othersLabel.gameObject.SetActive(showOtherLabel);
      if (showOtherLabel) {
        _othersLabel.Init($"Other: {missingSum:0.00}%", Color.grey, false);
        _othersLabel.transform.SetAsLastSibling();
      }
    
      _pieGraph.InitPieGraph(_pieChartModel, false, false);
      _labelContainer.SetLayoutDirty();
    }
    
    /// <summary>
    /// Redraws from the cached model and does nothing before the first SetWelltop.
    /// </summary>
    private void TyRedrawPieChart() {
      if (_pieChartModel != null) {
        _pieGraph.InitPieGraph(_pieChartModel, false, false);
      } 
    }
    
    /// <summary>
    /// The camera handler is looked up lazily on first access and cached statically for all
    /// widgets.
    /// </summary>
    protected static WellpathNavigationHandler Navigation => _navigation ??= CameraManager.Instance.WellpathCamera;
    static WellpathNavigationHandler _navigation;

    /// <summary>
    /// The welltop is stored by name and is null when no welltop is selected, meaning all welltops.
    /// </summary>
    public PieChartModel GetSettings() {
      return new PieChartModel {
        WellboreId = Well.Wellbore.ContentId,
        WidgetPosition = transform.position,
        
        WelltopSource = _welltopInput.SelectedSource,
        Welltop = SelectedWelltop?.Name,
        plotSource = PlotSource
      };
    }
    

    public PieChartWidget SetSettings(PieChartModel model) {
      
      // The saved source is replaced by the closest log source the wellbore has before being
      // applied.
      Well.Wellbore.LanmedexData.GetClosestLogSource(model.plotSource, out var cSource);
      model.plotSource = cSource;
      
      UpdateLogSource(model.plotSource);
      _welltopInput.TrySetWelltop(model.WelltopSource, model.Welltop);
      // SetWelltop runs again because UpdateLogSource used the welltop selected before
      // TrySetWelltop changed it.
      SetWelltop(_welltopInput.SelectedWelltop);
      
      if (model.ApplyPosition) {
        RectTr.position = model.WidgetPosition;
      }
      
      // The pie graph is drawn once more on the next frame from the cached model.
      InputHandler.Instance.CallNextFrame(TyRedrawPieChart);
      
      return this;
    }

    void Clear() {
      
    }
  }
}
