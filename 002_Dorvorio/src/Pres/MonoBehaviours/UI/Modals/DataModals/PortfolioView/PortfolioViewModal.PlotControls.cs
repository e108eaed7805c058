/*
 * Drives the portfolio view's plot controls: stacking mode, unit, legend selection, the resizable
 * hierarchy sidebar, the ownership sidebar, and the loading and error visuals. RefreshStacking
 * turns the active stacking mode into renderer settings. It then restores the legend selection
 * saved for the current tab and selection type, or a default, while _pauseSaveLegend holds off
 * saving. Legend changes arrive a frame later in LegendChanged, which stores them through
 * SaveLegendSelection. TypeSelectionChanged and TryFixSelection keep the summary item apart from
 * the other types, with _stopRecursive blocking re-entry. Update feeds the dragged mouse position
 * to SetHierarchyWidth while the resize handle is grabbed.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal
    {
        /// <summary>
        /// Reapplies the stacking mode to the main plot renderer and rebuilds the legend selection,
        /// then schedules a redraw.
        /// </summary>
        private void RefreshStacking()
        {
            _stackGroups = (StackGroups)_stackGroupsButtonGroup.Value;
            // A hidden control stacks by profile meanwhile; the chosen stacking (a loaded
            // scenario's) is kept for DrawAssets to show once the control is back.
            if (_stackByGroup.gameObject.activeInHierarchy)
                _renderedStackingType = ActiveStackingType;
            // Set first so the programmatic selection changes below don't overwrite the saved
            // selection through SaveLegendSelection; it is cleared again before the redraw.
            _pauseSaveLegend = true;

            // Phase and Profile stack by series name; the other modes use linear stacking. Any
            // mode outside these six throws.
            StackingType GetDataStackingType() =>
                ActiveStackingType switch
                {
                    DataStackingType.Linear
                        or DataStackingType.Company
                        or DataStackingType.Asset
                        or DataStackingType.Licensee => StackingType.Linear,
                    DataStackingType.Phase or DataStackingType.Profile => StackingType.SeriesName,
                    _ => throw new ArgumentOutOfRangeException(nameof(ActiveStackingType), ActiveStackingType, null)
                };

            // Only Phase and Profile stack line plots as well as areas.
            bool GetStackLinePlots() =>
                ActiveStackingType switch
                {
                    DataStackingType.Linear
                        or DataStackingType.Company
                        or DataStackingType.Asset
                        or DataStackingType.Licensee => false,
                    DataStackingType.Phase or DataStackingType.Profile => true,
                    _ => throw new ArgumentOutOfRangeException(nameof(ActiveStackingType), ActiveStackingType, null)
                };

            // Linear stacking on the Economics tab allows one legend item; every other case allows
            // several.
            SelectionType GetSelectionType() =>
                ActiveStackingType switch
                {
                    DataStackingType.Linear => _currentTab == TabType.Economics
                            ? SelectionType.Single
                            : SelectionType.Multiple,
                    DataStackingType.Phase
                        or DataStackingType.Profile
                        or DataStackingType.Company
                        or DataStackingType.Asset
                        or DataStackingType.Licensee => SelectionType.Multiple,
                    _ => throw new ArgumentOutOfRangeException(nameof(ActiveStackingType), ActiveStackingType, null)
                };

            var stacking = GetDataStackingType();
            var selectionType = GetSelectionType();

            _mainPlotRenderer.SetStackingType(stacking);
            _mainPlotRenderer.SetStackLinePlots(GetStackLinePlots());

            // The selection type must be set before the lookup below, because the saved entry is
            // keyed by CurrentSelectionType.
            _mainPlotRenderer.PlotLegendSelection.SetSelectionType(selectionType);

            // An empty or null saved selection falls through to the defaults in the else branch.
            ColorLabelPair[] saved = GetSavedLegendSelection(_currentTab, _mainPlotRenderer.PlotLegendSelection.CurrentSelectionType)?.ToArray();

            if (saved.HasContent())
            {
                _mainPlotRenderer.PlotLegendSelection.TrySetSelected(saved);
            }
            else
            {
                switch (selectionType)
                {
                    case SelectionType.None:
                        break;
                    case SelectionType.SingleAndNone:
                        break;
                    case SelectionType.Single:
                        // Picks the first legend item, or null when the legend has no items.
                        _mainPlotRenderer.PlotLegendSelection.SetSelected(_mainPlotRenderer.PlotLegendSelection.LayoutItems.FirstOrDefault());
                        break;
                    case SelectionType.Multiple:
                        // For Multiple, all legend items are run through GetFixedSelection, which
                        // drops the summary item when other types are present, and then applied.
                        var multipleSelection = GetFixedSelection(_mainPlotRenderer.PlotLegendSelection.LayoutItems.ToArray());
                        _mainPlotRenderer.PlotLegendSelection.SetSelected(multipleSelection, false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            _pauseSaveLegend = false;

            DirtyRedrawPlot();
        }

        private void RefreshUnit() => SetUnit((HcUnit)_unitRadioButtonGroup.Value);

        private void SetUnit(HcUnit unit)
        {
            _hcUnit = unit;
            DirtyProfilePlotModelsData();
        }

        /// <summary>
        /// Returns the multiplier for one data type under the current unit. Tabs other than
        /// Production or R&amp;R always get 1. For kboepd or KBBLPD, the first entry in
        /// Production.Conversions matching both unit and type supplies its Formula, and no match
        /// gives 1. Any other unit throws.
        /// </summary>
        private float GetUnitConversionRate(string type)
        {
            HcUnit hcUnit = _hcUnit;
            if (!_isProductionOrRnrTab) return 1f;
            switch (hcUnit)
            {
                case HcUnit.kboepd:
                case HcUnit.KBBLPD:
                    foreach (var conversion in Production.Conversions)
                        if (conversion.Unit == hcUnit && conversion.Type == type)
                            return conversion.Formula;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return 1f;
        }

        /// <summary>
        /// Shows the reset-all-risking button only when some profile's risking differs from its
        /// default. The image, the optional tint component, the button and its second child are all
        /// toggled together.
        /// </summary>
        private void RefreshCanResetAllRisking()
        {
            var canReset = GetCanReset();
            _resetAllRiskingButton.GetComponent<UnityEngine.UI.Image>().enabled = canReset;
            var comp = _resetAllRiskingButton.GetComponent<MultiGraphicsColorTintSelectable>();
            if (comp)
                comp.enabled = canReset;

            _resetAllRiskingButton.enabled = canReset;

            _resetAllRiskingButton.transform.GetChild(1).gameObject.SetActive(canReset);
            
            bool GetCanReset()
            {
                ProfileState[] allProfilesStates = GetAllProfilesStates();
            
                foreach (var state in allProfilesStates)
                {
                    // Differences up to 0.001 count as equal, so a value of 50.0005 against a
                    // default of 50 does not enable the reset.
                    var diff = Math.Abs(state.RiskingPercentage.Value - state.DefaultRiskingPercentage);

                    if (diff > 0.001f)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Resets every profile state. The button is refreshed by RefreshCanResetAllRisking, which
        /// this method does not call.
        /// </summary>
        private void ResetAllRisking()
        {
            ProfileState[] allProfilesStates = GetAllProfilesStates();
            
            foreach (var state in allProfilesStates)
            {
                state.ResetRisking();
            }
        }

        /// <summary>
        /// Stores the current sorted legend selection into the entry for this tab and selection
        /// type. It is skipped while loading, without tabs or saved entries, and during
        /// programmatic changes flagged by _pauseSaveLegend.
        /// </summary>
        private void SaveLegendSelection()
        {
            if (_isLoading) return;
            if (!_availableTabs.HasContent()) return;
            if (!_savedPlotSelection.HasContent()) return;
            if (_pauseSaveLegend) return;
            ColorLabelPair[] selection = _mainPlotRenderer.PlotLegendSelection.SelectionSorted?.ToArray();
            var type = _mainPlotRenderer.PlotLegendSelection.CurrentSelectionType;
            var save = GetPlotSelectionObject(_currentTab, type);
            if (save == null) return;
            // The stored value is normalised first, so a summary item selected together with other
            // types is saved without the summary.
            save.Selection = GetFixedSelection(selection);
        }

        /// <summary>
        /// Returns the saved selection for a tab and selection type. A missing entry gives the
        /// default selection. An entry with a null Selection gets the default written into it. An
        /// empty Multiple selection falls back to every legend item, fixed.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ColorLabelPair> GetSavedLegendSelection(TabType tab,
            SelectionType selectionType)
        {
            PlotSelection save = GetPlotSelectionObject(tab, selectionType);
            if (save == null) return GetDefaultSelection();
            if (save.Selection == null)
                save.Selection = GetDefaultSelection();

            ColorLabelPair[] saved = save.Selection?.ToArray();

            if (_mainPlotRenderer.PlotLegendSelection.CurrentSelectionType == SelectionType.Multiple &&
                !saved.HasContent())
            {
                saved = GetFixedSelection(_mainPlotRenderer.PlotLegendSelection.LayoutItems.ToArray());
            }

            return saved;
        }

        /// <summary>
        /// The R&amp;R tab shares the Production tab's saved selections. Returns the first entry
        /// matching tab and selection type, or null.
        /// </summary>
        private PlotSelection GetPlotSelectionObject(TabType tab, SelectionType selectionType)
        {
            if (tab == TabType.ReservesAndResources)
                tab = TabType.Production;

            foreach (var save in _savedPlotSelection)
            {
                if (save.Tab == tab && save.SelectionType == selectionType)
                    return save;
            }

            return null;
        }

        /// <summary>
        /// Defers LegendChanged to the next frame under a fixed id, so a run of selection events is
        /// handled after they settle.
        /// </summary>
        private void DirtyLegendChanged() => InputHandler.Instance.CallNextFrameId("ProductionProfilesModal_LegendChanged", LegendChanged);

        /// <summary>
        /// Reacts to a settled legend selection: it ignores one identical to the last applied,
        /// records it, saves it, and redraws the modes that need a full redraw.
        /// </summary>
        private void LegendChanged()
        {
            if (_isLoading) return;

            ColorLabelPair[] selection = _mainPlotRenderer.PlotLegendSelection.Selection ?.ToArray();

            if (_appliedLegend != null)
            {
                // The compared _appliedLegend is the unsorted Selection, while SaveLegendSelection
                // stores SelectionSorted.
                if (selection.EqualsCollection(_appliedLegend)) 
                    return;
            }
            _appliedLegend = selection;
            
            SaveLegendSelection();

            // Linear stacking, and Company stacking (which sums the selected types), are redrawn in
            // full on a legend change. The other modes filter the plot in TypeSelectionChanged.
            if (_renderedStackingType == DataStackingType.Linear || _renderedStackingType == DataStackingType.Company)
                DirtyRedrawPlot();
        }

        /// <summary>
        /// Handles a single legend item toggle and keeps the summary item exclusive. Selecting the
        /// summary sets it as the selection, and selecting any other type removes the summary. When
        /// the last item is deselected, the summary gives way to all types and a type gives way to
        /// the summary, so the legend is never left empty. The filtered plot is then marked for
        /// redraw.
        /// </summary>
        private void TypeSelectionChanged(ColorLabelPair type, bool isSelected)
        {
            if (!_mainPlotRenderer.HasDrawnPlot)
                return;

            // The selection calls below can raise this handler again; the flag makes those nested
            // calls return at once.
            if (_stopRecursive) return;
            _stopRecursive = true;

            _pauseSaveLegend = true;

            // The summary rules apply only when the legend actually contains the summary item.
            if (_mainPlotRenderer.PlotLegendSelection.LayoutItems.Contains(_summaryItem))
            {
                var isSummary = type.Equals(_summaryItem);
                if (isSelected)
                {
                    if (isSummary)
                    {
                        _mainPlotRenderer.PlotLegendSelection.SetSelected(type);
                    }
                    else
                    {
                        _mainPlotRenderer.PlotLegendSelection.RemoveSelected(_summaryItem);
                    }
                }
                else
                {
                    if (!_mainPlotRenderer.PlotLegendSelection.HasSelection)
                        if (isSummary)
                            SetAllTypesSelected();
                        else
                            _mainPlotRenderer.PlotLegendSelection.SetSelected(_summaryItem);
                }
            }

            // Runs even when no summary item exists, so every toggle refreshes the filtered plot.
            _mainPlotRenderer.DirtyFilteredPlot();

            _stopRecursive = false;

            _pauseSaveLegend = false;
        }

        /// <summary>
        /// Re-applies the current sorted selection after passing it through GetFixedSelection,
        /// using the same re-entry guard as TypeSelectionChanged.
        /// </summary>
        private void TryFixSelection()
        {
            if (!_mainPlotRenderer.HasDrawnPlot)
                return;

            if (_stopRecursive) return;
            _stopRecursive = true;

            var fixedSelection = GetFixedSelection(_mainPlotRenderer.PlotLegendSelection.SelectionSorted?.ToArray());

            _mainPlotRenderer.PlotLegendSelection.TrySetSelected(fixedSelection);

            _stopRecursive = false;
        }

        /// <summary>
        /// Builds the selection used when nothing is saved, from the types available for the
        /// current tab and stacking. Returns null when none are available. None and SingleAndNone
        /// get an empty array, Single gets the first available type, and Multiple gets all
        /// available types without the summary item when the legend shows it.
        /// </summary>
        private ColorLabelPair[] GetDefaultSelection()
        {
            var type = _mainPlotRenderer.PlotLegendSelection.CurrentSelectionType;

            var allAvailable = GetAllAvailable(_currentTab, ActiveStackingType);

            if (!allAvailable.HasContent()) return null;

            switch (type)
            {
                case SelectionType.None:
                case SelectionType.SingleAndNone:
                    return Array.Empty<ColorLabelPair>();
                case SelectionType.Single:
                    return new[] { allAvailable.First() };
                case SelectionType.Multiple:
                    return _mainPlotRenderer.PlotLegendSelection.LayoutItems.Contains(_summaryItem)
                        ? allAvailable.Except(new[] { _summaryItem }).ToArray()
                        : allAvailable;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Coerces a selection into one valid for the current selection type. Returns null when no
        /// types are available.
        /// </summary>
        private ColorLabelPair[] GetFixedSelection(ColorLabelPair[] selection)
        {
            var type = _mainPlotRenderer.PlotLegendSelection.CurrentSelectionType;

            var allAvailable = GetAllAvailable(_currentTab, ActiveStackingType);

            if (!allAvailable.HasContent()) return null;

            var hasContent = selection.HasContent();

            switch (type)
            {
                case SelectionType.None:
                    return Array.Empty<ColorLabelPair>();
                case SelectionType.Single:
                    // A Single selection must have exactly one item; otherwise the first available
                    // type replaces it.
                    return hasContent && selection.Length == 1
                        ? selection
                        : new[] { allAvailable.First() };
                case SelectionType.SingleAndNone:
                    // SingleAndNone accepts an empty or one-item selection and returns null for
                    // two or more.
                    if (hasContent && selection.Length != 1)
                        return null;
                    return selection;
                case SelectionType.Multiple:
                    if (allAvailable.Contains(_summaryItem))
                    {
                        // With a summary available, the summary is dropped when the selection is
                        // empty or mixes it with other types: [Summary, Oil] becomes [Oil], while
                        // [Summary] alone passes through unchanged. A null selection stays null
                        // here.
                        if (!hasContent || selection.Length >= 2 && selection.Contains(_summaryItem))
                        {
                            return selection?.Except(new[] { _summaryItem }).ToArray();
                        }
                    }
                    else
                    {
                        return selection;
                    }

                    return selection;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Selects every legend item except the summary item.
        /// </summary>
        private void SetAllTypesSelected() =>
            _mainPlotRenderer.PlotLegendSelection.SetSelected(_mainPlotRenderer.PlotLegendSelection.LayoutItems
                .Except(new[] { _summaryItem }), false);

        /// <summary>
        /// The resize highlight is shown only while the hierarchy is expanded and its handle is
        /// dragged or hovered.
        /// </summary>
        private void RefreshHierarchyResizeVisuals() => _hierarchyResizeHoveredGraphics.SetVisible(_hierarchyIsExpanded && (_hierarchyResizeDragHandler.IsDragged || _hierarchyResizeHoverHandler.IsHovered));

        private void SetHierarchyResizeGrabbed(bool grabbed)
        {
            // Stores the gap between the handle and the cursor so dragging does not jump the
            // handle to the cursor. It is recomputed on both grab and release.
            _mouseOffsetOnGrabbedHierarchyResizeX = _hierarchyResizeDragHandler.RectTr.position.x - InputHandler.MousePosition.x;
            _hierarchyResizeIsGrabbed = grabbed;

            InputHandler.SetCursor(grabbed ? InputHandler.MouseSprite.ScaleHorizontal : InputHandler.MouseSprite.Idle);
        }

        private void ToggleHierarchyExpanded() => SetHierarchyExpanded(!_hierarchyIsExpanded);

        private void RefreshHierarchyExpanded() => SetHierarchyExpanded(_hierarchyIsExpanded);

        private void SetHierarchyExpanded(bool expanded)
        {
            var to = expanded ? _hierarchyExpandedWidth : HierarchyCollapsedWidth;
            SetHierarchyWidth(to);
        }

        /// <summary>
        /// Applies a requested hierarchy width. Any width of 120 or less collapses the sidebar;
        /// wider values are clamped to the fullscreen or windowed maximum and remembered for
        /// re-expanding. For example, 100 collapses, and 900 against a maximum of 600 expands to
        /// 600.
        /// </summary>
        private void SetHierarchyWidth(float width)
        {
            var maxWidth = FullscreenOn ? HierarchyMaxWidthFullscreen : HierarchyMaxWidthNonFullscreen;
            const float minToDisplay = 120f;

            _hierarchyIsExpanded = width > minToDisplay;

            if (!_hierarchyIsExpanded)
            {
                width = HierarchyCollapsedWidth;
            }
            else
            {
                width = Mathf.Clamp(width, minToDisplay, maxWidth);
                _hierarchyExpandedWidth = width;
            }

            RefreshHierarchyResizeVisuals();
            _showHierarchySidebarArrow.rectTransform.RotateArrowIcon(_hierarchyIsExpanded);
            FadeableElement.SetMultipleVisible(_hideHierarchyFaders, _hierarchyIsExpanded);

            // The plot container starts just right of the expanded sidebar plus spacing, or at 0
            // when collapsed. The tab bar is shifted 28 units in only when collapsed.
            var containerLeft = _hierarchyIsExpanded ? width + MainContainersSpacing : 0f;
            var tabLeft = !_hierarchyIsExpanded ? 28 : 0;

            var duration = 0.2f;

            // All four tweens run for 0.2 seconds, so the sidebar, handle, plot container and tabs
            // move together; the handle sits 8 units past the sidebar edge.
            _hierarchySidebarFader.RectTr().DOSizeDelta(Vector2.right * width, duration);
            _hierarchyResizeHoverHandler.RectTr.DOAnchorPosX(width + 8, duration);
            DOTween.To(() => _outerPlotContainer.offsetMin.x, t => _outerPlotContainer.SetOffsetMinX(t), containerLeft, 0.2f);
            DOTween.To(() => _plotTypeTabController.RectTr().offsetMin.x, t => _plotTypeTabController.RectTr().SetOffsetMinX(t), tabLeft, 0.2f);
        }

        /// <summary>
        /// Runs only while the resize handle is grabbed. It converts the mouse x into canvas units
        /// relative to the hierarchy's left edge, removes the handle's 8-unit offset and adds the
        /// grab offset.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            if (!_hierarchyResizeIsGrabbed) return;

            var hierarchyLeftInCanvas = _hierarchy.RectTr.GetRectBounds().Left / MainCanvas.CanvasScale;
            var current = InputHandler.MousePosition.x / MainCanvas.CanvasScale - hierarchyLeftInCanvas - 8f + _mouseOffsetOnGrabbedHierarchyResizeX;

            SetHierarchyWidth(current);
        }

        /// <summary>
        /// Makes the first stacking button interactable.
        /// </summary>
        private void RefreshStackByCompanyInteractable() => _stackByButtons[0].interactable = true;

        private void RefreshShowLicenseeButtonVisible() => _showOwnershipToggle.gameObject.SetActive(!_isLoading);

        private void RefreshPlotOptions()
        {
            _npvControlsContainer.gameObject.SetActive(_currentTab == TabType.Economics);
            _rnrYearRangeText.gameObject.SetActive(_isRnrTab);
            // Shows the reference range as, for example, "2020 to 2030".
            _rnrYearRangeText.text = $"{_referenceYearRange.Value.From} to {_referenceYearRange.Value.To}";

            _phaseText.text = _isProductionOrRnrTab ? "Phase" : "Element";
            // Production and R&R label the grouping "Phase", and R&R shows volumes in mmboe rather
            // than kboepd.
            _kboepdText.text = _isRnrTab ? "mmboe" : "kboepd";

            _unitRadioButtonGroup.RectTr.parent.gameObject.SetActive(!_isLoading && _isProductionOrRnrTab);
        }

        private void PlotSelectionSizeChanged() { }

        /// <summary>
        /// Schedules RefreshStacking for the next frame under a fixed id.
        /// </summary>
        private void DirtyStackingOptions() => InputHandler.Instance.CallNextFrameId("portfolioview_RefreshStackingOptions", RefreshStacking);

        private void RefreshStackingOptions()
        {
            var isVisible = _hasPlottableData && !_isLoading;
            _stackByGroup.RectTr.parent.gameObject.SetActive(isVisible);

            // Rebuilds the grandparent layout at once so siblings reposition in the same frame as
            // the visibility change.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_stackByGroup.RectTr.parent.parent.RectTr());
        }

        private void ToggleOwnershipSidebarOpen() => SetOwnershipSidebarOpen(!_licenceesVisible);

        /// <summary>
        /// Opens or closes the ownership sidebar. Closing shrinks it to the collapsed width and
        /// moves the plot area's right offset to the panel width plus 8; opening sets that offset
        /// to 0.
        /// </summary>
        private void SetOwnershipSidebarOpen(bool open, bool tween = true)
        {
            _licenceesVisible = open;

            _showLicenceesButtonArrow.RotateArrowIcon(open, 0f, 180f, tween);

            var plotAreaSpacingRight = open ? 0 : (_ownershipSidepanelWidth + 8);
            var sidebarWidth = open ? _ownershipSidepanelWidth : HierarchyCollapsedWidth;

            
            TweenLicenseesSidebar(sidebarWidth, plotAreaSpacingRight);
            
            _ownershipContentFader.SetVisible(open);
        }

        private void SetOwnershipSidebarEnabled(bool sidebarEnabled)
        {
            _ownershipSidebarOuter.gameObject.SetActive(sidebarEnabled);
            // The plot container's right edge is pulled in by the panel width plus 8 whenever the
            // sidebar is enabled, and reset to 0 when disabled.
            _outerPlotContainer.SetOffsetMaxX(sidebarEnabled ? -(_ownershipSidepanelWidth + 8f) : 0);

            if (!sidebarEnabled)
            {
                TweenLicenseesSidebar(0, 0);
                return;
            }
            SetOwnershipSidebarOpen(true);
        }

        /// <summary>
        /// Tweens the plot area's right offset and the sidebar width over 0.2 seconds. Any running
        /// tweens are killed first so repeated toggles don't fight over the same values.
        /// </summary>
        private void TweenLicenseesSidebar(float sidebarWidth, float plotAreaOffsetRight)
        {
            
            _plotAreaTween?.Kill();
            _ownershipSidebarTween?.Kill();

            _plotAreaTween = DOTween
                .To(() => _mainPlotRenderer.RectTr.offsetMax.x, x => _mainPlotRenderer.RectTr.SetOffsetMaxX(x), plotAreaOffsetRight, 0.2f);
            
            _ownershipSidebarTween = DOTween.To(() => _ownershipSidebarOuter.sizeDelta.x, x => _ownershipSidebarOuter.SetDeltaWidth(x), sidebarWidth, 0.2f);
        }

        /// <summary>
        /// Loading is true while any loader flag is set or any asset data is still loading.
        /// </summary>
        private void RefreshIsLoading()
        {
            var isLoading = AllLoaders.HasAny(l => l.Value) || _assetData.HasAny(d => d.IsLoading);

            _isLoading.Value = isLoading;
        }

        /// <summary>
        /// Applies every visual tied to the loading state. Entering loading refreshes
        /// interactability and clears errors. Leaving it initialises plot data, schedules asset
        /// loading and enables the ownership sidebar when ownership data exists.
        /// </summary>
        private void SetIsLoadingVisuals(bool isLoading)
        {
            SetIsLoading(isLoading);
            _hierarchySidebarFader.SetVisible(!isLoading);

            SetHasAnyContent(_hasContent);

            RefreshPlotOptions();
            RefreshShowLicenseeButtonVisible();
            RefreshStackingOptions();
            RefreshShowTabs();

            if (isLoading)
            {
                RefreshIsInteractable();
                ClearError();
            }
            else
            {
                InitializePlotData();
                DirtyLoadSelectedAssets();
                SetOwnershipSidebarEnabled(_hasOwnershipData);
            }
        }

        /// <summary>
        /// Plot controls stay hidden while loading even when content exists.
        /// </summary>
        private void SetHasAnyContent(bool hasAnyContent)
        {
            _hasContent = hasAnyContent;
            _hierarchySidebarFader.gameObject.SetActive(hasAnyContent);
            _plotControlsContainer.gameObject.SetActive(hasAnyContent && !_isLoading);
        }

        private void RefreshShowTabs()
        {
            bool isVisible = !_hasError && !_isLoading;
            _plotTypeTabController.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Shows the capped-stacks indicator when fewer stacks were drawn than exist. For example,
        /// 8 drawn out of 12 shows the tooltip "max 8 per year, out of up to 12".
        /// </summary>
        private void RefreshSkippedStacksIndicator((int totalStacks, int stackedTotalStacks) stacksInfo)
        {
            var isVisible = stacksInfo.stackedTotalStacks < stacksInfo.totalStacks;

            _cappedProfileSetsIndicator.gameObject.SetActive(isVisible);

            if (!isVisible) return;

            _cappedProfileSetsTooltip.Text =
                $"Profile sets are limited to max {stacksInfo.stackedTotalStacks} per year,\nout of up to {stacksInfo.totalStacks} possible";
        }

        private void ClearError() => SetError(string.Empty);

        /// <summary>
        /// A null, empty or whitespace message clears the error. Plot data is cleared only when an
        /// error is shown and either its visibility or its text changed, so repeating the same
        /// error does not clear the plot again.
        /// </summary>
        private void SetError(string message)
        {
            _hasError = !message.IsNullOrWhitespace();

            var hasSameState = _messageText.gameObject.activeSelf == _hasError && _messageText.text == message;

            _messageText.gameObject.SetActive(_hasError);
            _messageText.text = message;

            RefreshIsInteractable();

            if (_hasError && !hasSameState)
                ClearPlotData();
        }
    }
}
