/*
 * Draws one movable plot column for a single well in the wellpath view, pinned horizontally to the
 * well's projected screen position and draggable sideways. InitBase wires the shared pools, popups
 * and buttons once per instance, and Init then binds the column to a well and plot source,
 * registers it in the well's GraphsForOffset and follows the well's world offset. A selection
 * change goes through SetSelection into the track model and the input legend, and then into
 * RefreshPlotGraphModels, which asks the well for a graph model and pushes it, with scale entries
 * and override settings, to the renderer. GetSettings and SetSettings save and restore position,
 * draw settings, selection strings and parameters as a LogGraphModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
	/// <summary>
	/// A UI column that implements ISelectionTarget, so the shared SelectionWidgets can feed item
	/// selections into it. It also tracks pointer hover itself every frame, in addition to the
	/// event-system callbacks.
	/// </summary>
	[RequireComponent(typeof(FadeableElement))]
	public class BarPlotGraph : MonoBehaviour, ISelectionTarget, IPointerEnterHandler, IPointerExitHandler {
		/// <summary>
		/// Once InitBase has subscribed, each change runs LogSourceUpdated, which resets settings,
		/// buttons and selection for the new source.
		/// </summary>
		public readonly SWatchable<PlotSource> LogSource = new SWatchable<PlotSource>();
		/// <summary>
		/// Shows or hides the grab handle through the fader, and feeds RefreshHighlighted together
		/// with the hover state of the assigned input widget.
		/// </summary>
		public readonly BoolWatchable IsHovered = new BoolWatchable();

		[SerializeField]
		private Image _headerBg;

		[SerializeField]
		private TMP_Text _wellLabel;
		[SerializeField]
		private Button _optionsButton;

		[SerializeField]
		private EventTrigger _optionsButtonTrigger;

		[SerializeField]
		private Button _removeButton;

		[SerializeField]
		private FadeableElement _grabbableFader;

		[SerializeField]
		private RoundedRect _background;

		[SerializeField]
		private Image _topGradient;

		[SerializeField]
		[Space]
		private VerticalLayoutGroup _mainVerticalLayout;
		private RectTransform _rectTr;

		[SerializeField]
		[Space]
		private HorizontalLayoutGroup _plotRendererLayout;

		[SerializeField]
		private ContentSizeFitter _plotRendererLayoutFitter;

		[SerializeField]
		private RectTransform _plotRendererLayoutRectTr;

		[SerializeField]
		private WellViewBarPlotRenderer _trackRenderer;

		private IPlotTrackModel _trackModel;

		public RectTransform RectTr => _rectTr ?? (_rectTr = this.gameObject.GetComponent<RectTransform>());

		private RectTransform _parent;

		/// <summary>
		/// Cached on first access, so the value stays the first parent even if the column is moved
		/// to another parent later.
		/// </summary>
		public RectTransform Parent => _parent ?? (_parent = this.RectTr.parent.GetComponent<RectTransform>());

		private WellViewBarPlotRenderer DefaultRenderer => _trackRenderer;

		private static WellpathNavigationHandler _navigation;

		/// <summary>
		/// Static, so every column shares one handler, fetched from CameraManager the first time
		/// any column needs it.
		/// </summary>
		protected static WellpathNavigationHandler Navigation => _navigation ?? (_navigation = CameraManager.Instance.WellpathCamera);

		/// <summary>
		/// Falls back to FloatRange.Zero when there is no renderer.
		/// </summary>
		public FloatRange CurrentAutoScale => DefaultRenderer?.MaxVisibleScale ?? FloatRange.Zero;

		public bool IsRenderingAnything => HasContent;
		public float AnchoredPositionX { get; private set; }

		public const float Width = 120f;

		/// <summary>
		/// True only while a well is bound and the current selection reports content.
		/// </summary>
		private bool HasContent => Well != null && _selection.HasContent();

		[Space]
		[SerializeField]
		private Button _changeSelectionButton;

		[SerializeField] private PlotInputLegendUi _inputLegendUi;

		[Space]
		[SerializeField]
		private PlotSourceIndicatorUi _plotSourceIndicatorUi;
		#region WellTops
		[SerializeField]
		private RectTransform _welltopToggles;

		[SerializeField]
		private Toggle _formationsToggle;

		[SerializeField]
		private Toggle _groupsToggle;

		#endregion
		/// <summary>
		/// Effective selection after single-item substitution and track-model expansion in
		/// SetSelection; the renderer and the legend read this one.
		/// </summary>
		private IPlotItem[] _selection;
		/// <summary>
		/// The selection exactly as passed to SetSelection; formulaRefs reads this one when saving,
		/// so a saved selection holds what the user picked rather than the expanded items.
		/// </summary>
		private IPlotItem[] _rawSelection;

		public PlotItemType ItemType => LogSource.Value.ItemType;
		public IPlottableMetaData Data => this.Well.GetPlotMetaData(this.LogSource.Value, false);

		public WellpathViewer Well { get; private set; }

		public IEnumerable<IPlotItem> Selection => _selection;

		public Action OnSelectionChanged;
		/// <summary>
		/// Static and overwritten by every InitBase call, so all columns talk to the same widget
		/// set.
		/// </summary>
		private static SelectionWidgets _selectionWidgets;

		public object SelectionParameters { get; private set; }

		public Components.ListSelectionInput.SelectionType SelectionType => Components.ListSelectionInput.SelectionType.Multiple;
		public PlotSource Source => LogSource.Value;
		
		/// <summary>
		/// Asks the shared widgets whether this column is their current target.
		/// </summary>
		public bool IsUsingInput => _selectionWidgets.IsUser(this);

		public Action OnRemove;

		/// <summary>
		/// Unregisters from the well's offset list before the owner's OnRemove handler runs.
		/// </summary>
		private void RemoveGraph() {
			Well.GraphsForOffset.Remove(this);
			OnRemove?.Invoke();
		}

		private bool _componentsInited;

		private static Pool<GraphLegendUi> _graphLegendUiPool;
		private static PlotSettingsPopup _plotSettingsPopup;
		private bool _skipInputAssigning;
		private AvailablePlotSettings _plotSettings;



		/// <summary>
		/// Hover watchable of the currently assigned input widget, kept so SubscribeWidget can
		/// detach the old handler before attaching a new one.
		/// </summary>
		private BoolWatchable _activeInputWidgetHovered;

		private Color _gammaSandColor;

		private BarPlotTooltip Tooltip { get; set; }

		/// <summary>
		/// Runs its wiring only once per instance; later calls return at once. The remove button
		/// starts visible and the options button hidden, and SetPlotSetting swaps them when the
		/// source has settings.
		/// </summary>
		public BarPlotGraph InitBase(SelectionWidgets selectionWidgets, Pool<ColoredLabel> selectionUiPool, Pool<GraphLegendUi> graphLegendUiPool, PlotSettingsPopup optionsPopup,
			CuttingsPlotSourcePopup cuttingsPlotSourcePopup, BarPlotTooltip tooltip) {
			if (_componentsInited) {
				return this;
			}
			_selectionWidgets = selectionWidgets;
			_graphLegendUiPool = graphLegendUiPool;
			_plotSettingsPopup = optionsPopup;
			_trackRenderer.Init(_graphLegendUiPool);
			Tooltip = tooltip;
			WellViewBarPlotRenderer.Tooltip = Tooltip;

			_inputLegendUi.BaseInit(selectionUiPool);

			// Resizing the plot layout calls RefreshWidth, so the column width follows its
			// content.
			_plotRendererLayoutRectTr.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = RefreshWidth;
			_changeSelectionButton.onClick.AddListener(TryAssignInput);

			_removeButton.gameObject.SetActive(true);
			_optionsButton.gameObject.SetActive(false);
			_removeButton.onClick.AddListener(RemoveGraph);

			var eventTrigger = this._optionsButton.GetComponent<EventTrigger>();
			// Opening the options popup through this trigger runs InitPlotSettingsPopup, which
			// loads this column's settings into it.
			optionsPopup.AddTrigger(eventTrigger, InitPlotSettingsPopup);
			LogSource.OnChanged += LogSourceUpdated;
			IsHovered.OnChanged += this._grabbableFader.SetVisible;

			_componentsInited = true;
			return this;
		}

		/// <summary>
		/// Binds the column to a well and source. _skipInputAssigning is true unless targetInput is
		/// set, so the TryAssignInput call inside LogSourceUpdated does not take the shared input
		/// widget; the flag is cleared again at the end.
		/// </summary>
		public BarPlotGraph Init(WellpathViewer well, PlotSource plotSource, bool targetInput) {
			this.Well = well;

			_skipInputAssigning = !targetInput;
			_wellLabel.text = well.Wellbore.Name;

			IsHovered.Value = false;
			RefreshHighlighted();
			_background.borderThickness = 1f;
			_background.color = Color.white;
			_background.CornerBoxRadius = new RoundedRect.BoxRadius(8f);
			this._grabbableFader.GetComponent<EventTrigger>().SetDragEvents(Grab, Drop);
			_grabbableFader.HideImmediate();
			// Set before UpdateAnchors, because UpdateAnchors reapplies AnchoredPositionX after it
			// moves the anchors.
			this.AnchoredPositionX = this.GraphOffset;

			well.GraphsForOffset.Add(this);
			this.UpdateAnchors(well.OrigoOffsetWorld);
			// From here on the column follows camera and offset changes of the well, until Clear
			// unsubscribes.
			well.OnWorldOffsetChanged += this.UpdateAnchors;

			LogSource.Value = plotSource;
			// Called directly as well, so the source setup runs whether or not the watchable
			// raised a change for this value.
			LogSourceUpdated(LogSource.Value);

			_trackRenderer.Init(_graphLegendUiPool);
			_trackRenderer.OnPlotSourceChanged(plotSource);
			// Assigned with "=", so a reused column replaces its tooltip handler instead of adding
			// a second one.
			_trackRenderer.IsHovered.OnChanged = isHovered => SetTooltip(_trackRenderer, isHovered);

			// Each default model goes through SetPlotTrackModel, which overwrites _trackModel, so
			// the last one in the list is the one kept.
			var overrideModels = plotSource.GetDefaultTrackModels();
			foreach (var overrideModel in overrideModels) {
				SetPlotTrackModel(overrideModel);
			}
			RefreshPlotGraphModels();
			// Forces the layout to size itself now, so the width watcher and RefreshWidth see the
			// real plot width in this frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_plotRendererLayoutRectTr);
			if (targetInput) {
				this.TryAssignInput();
			}

			_skipInputAssigning = false;
			SetTheme(ApplicationSettings.Theme.UiStyle);
			return this;
		}

		/// <summary>
		/// The order matters: settings and buttons first, then the welltop toggles (shown only for
		/// a file named "Welltops"), then input assignment, then a null selection, which
		/// single-item types replace with their one item.
		/// </summary>
		private void LogSourceUpdated(PlotSource source) {
			SetPlotSetting(this.Well.GetPlotSettings(source));
			this._plotSourceIndicatorUi.gameObject.SetActive(true);
			this._welltopToggles.gameObject.SetActive(source.FileData.FileName == "Welltops");
			TryAssignInput();
			SetSelection((IPlotItem[])null, null);

			this._plotSourceIndicatorUi.SetSource(source);
			var hasAssignersInput = PlotUtility.HasPlotInputWidget(source.ItemType);
			this._changeSelectionButton.gameObject.SetActive(hasAssignersInput);
			this._trackRenderer.OnPlotSourceChanged(source);
		}

		/// <summary>
		/// The options and remove buttons are mutually exclusive. When settings exist, removal goes
		/// through the popup's OnRemoveClicked, which SubscribeSettings hooks to RemoveGraph.
		/// </summary>
		private void SetPlotSetting(AvailablePlotSettings plotSettings) {
			this._plotSettings = plotSettings;

			var hasSettings = !this._plotSettings.Equals(AvailablePlotSettings.None);
			this._optionsButton.gameObject.SetActive(hasSettings);
			this._removeButton.gameObject.SetActive(!hasSettings);
		}

		/// <summary>
		/// Runs each time the popup opens for this column, loading its settings and subscribing its
		/// handlers again.
		/// </summary>
		private void InitPlotSettingsPopup() {
			_plotSettingsPopup.SetSettings(this, this._plotSettings);
			SubscribeSettings(_plotSettingsPopup);
		}

		/// <summary>
		/// Returns null when the well reports broken data for this source; otherwise the ratios
		/// depend on the current SelectionParameters.
		/// </summary>
		public Dictionary<IPlotItem, float> GetValueRatios() {
			if (this.Well.CheckForBrokenData(LogSource)) {
				return null;
			}
			return this.Well.GetValueRatios(LogSource, SelectionParameters);
		}

		/// <summary>
		/// Returns null when the metadata is not an IPlotDataLog.
		/// </summary>
		public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData() {
			return (this.Well.GetPlotMetaData(LogSource.Value, false) as IPlotDataLog)?.GetAvailableData(this.LogSource.Value.ItemType);
		}

		/// <summary>
		/// A null model clears the track model and returns without a refresh. A locked scale is
		/// applied to the renderer here only for Basic tracks; MultiScale scales reach the renderer
		/// through GetScaleEntries. Any other track type throws.
		/// </summary>
		private void SetPlotTrackModel(IPlotTrackModel model) {
			_trackModel = model;
			if (model == null) {
				return;
			}

			if (model.HasLockedScale) {

				switch (model.TrackType) {
					case PlotTrackType.MultiScale:
						break;
					case PlotTrackType.Basic:
						var basicModel = model as BasicPlotTrackModel;
						if (basicModel.HasLockedScale) {
							_trackRenderer.SetLockedScale(basicModel.LockedScale.Value);
						}

						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			RefreshPlotGraphModels();
		}

		public void SetTheme(IUiStyle style) {
			this._topGradient.color = style.UiDark;
			this._headerBg.color = style.UiDark;
			this._grabbableFader.GetComponent<Image>().color = style.UiActivePrimary.Alpha(0.5f);
			this._grabbableFader.transform.GetChild(0).GetComponent<Image>().color = style.IconColor;
			this._wellLabel.StyleText(TextType.Menu);

			this._background.enableBorder = true;
			this._background.fillColor = style.UiDark.Alpha(0.2f);
			// Keeps the current border alpha, because the alpha carries the highlight state that
			// SetHighlighted animates.
			this._background.borderColor = style.IconColor.Alpha(this._background.borderColor.a);
			_trackRenderer.SetTheme(style);
			this._optionsButton.SetSelectableColors(SelectableStyle.Icon);
			this._removeButton.SetSelectableColors(SelectableStyle.Icon);

			StyleSelectionButton(style);
			_plotSourceIndicatorUi.SetTheme(style);
			ComponentStyling.StyleIconToggle(this._formationsToggle, style);
			ComponentStyling.StyleIconToggle(_groupsToggle, style);
			_inputLegendUi.SetTheme(style);
			_gammaSandColor = style.UiYellow;
		}

		/// <summary>
		/// Converts the well's world position into a horizontal anchor fraction of the parent.
		/// Example: a local x of 300 in a parent 1200 wide gives anchors at 0.25. Offsets are then
		/// reset, the width is restored, and the stored AnchoredPositionX is applied relative to
		/// the new anchor, so the column keeps its distance from the well as the camera moves.
		/// </summary>
		private void UpdateAnchors(Vector3 worldPosition) {
			var screenPoint = (Vector2)Navigation.Camera.WorldToScreenPoint(worldPosition);
			var localPoint = this.Parent.GetLocalPosition(screenPoint) / MainCanvas.CanvasScale;
			var width = this.RectTr.sizeDelta.x;
			var width1 = localPoint.x / Parent.rect.width;
			this.RectTr.anchorMin = new Vector2(width1, 0f);
			this.RectTr.anchorMax = new Vector2(width1, 1f);
			this.RectTr.ResetOffset();
			this.RectTr.sizeDelta = Vector2.right * width;
			this.TrySetAnchoredPosition(AnchoredPositionX);
		}

		
		/// <summary>
		/// Moves the highlight subscription from the old widget to the new one; a null widget only
		/// detaches the old one.
		/// </summary>
		public void SubscribeWidget(UiWidget widget) {
			if (this._activeInputWidgetHovered != null) {
				this._activeInputWidgetHovered.OnValueChanged -= this.RefreshHighlighted;
			}
			if(widget != null) {
				widget.IsHovered.OnValueChanged += this.RefreshHighlighted;
			}
			this._activeInputWidgetHovered = widget?.IsHovered;
		}

		/// <summary>
		/// Highlighted while either this column or its assigned input widget is hovered.
		/// </summary>
		private void RefreshHighlighted() {
			this.SetHighlighted(IsHovered.Value || (_activeInputWidgetHovered != null && _activeInputWidgetHovered.Value));
		}

		/// <summary>
		/// Animates the border alpha to 0.5 or 0 over 0.2 seconds, or with a zero duration when
		/// tween is false.
		/// </summary>
		public void SetHighlighted(bool highlighted, bool tween = true) {
			float duration = tween ? 0.2f : 0f;
			DOTween.To(() => _background.borderColor.a,
				a => _background.borderColor = _background.borderColor.Alpha(a),
				highlighted ? 0.5f : 0f, duration);
		}

		private float _offsetOnGrab;
		private bool _isGrabbed;

		/// <summary>
		/// Stores the gap between the anchored x and the mouse x in canvas units, so the grabbed
		/// point stays under the cursor. Example: anchored x 200 and mouse 500 at scale 2 give 250,
		/// so the offset is -50; the mouse at 600 then gives 300 - 50 = 250.
		/// </summary>
		private void Grab() {
			this._offsetOnGrab = this.RectTr.anchoredPosition.x - UnityEngine.Input.mousePosition.x / MainCanvas.CanvasScale;
			this._isGrabbed = true;
		}

		private void Drop() {
			this._isGrabbed = false;

		}

		[UsedImplicitly]
		private void Update() {
			if (_trackRenderer.HasTooltip) {
				Tooltip.Refresh(_trackRenderer.ContainerBounds);
			}
			var isHovered = this.RectTr.IntersectsPointer();
			if (IsHovered.Value != isHovered) {
				if (isHovered) {
					OnPointerEnter(null);
				} else {
					OnPointerExit(null);
				}
			}
			if (!_isGrabbed) {
				return;
			}
			// A release seen here ends the drag, but the position is still applied once more this
			// frame.
			if (!UnityEngine.Input.GetMouseButton(0)) {
				Drop();
			}
			var newPos = UnityEngine.Input.mousePosition.x / MainCanvas.CanvasScale;
			this.TrySetAnchoredPosition(newPos + _offsetOnGrab);
		}

		/// <summary>
		/// Does nothing without a well, while Init suppresses assignment, or when the item type has
		/// no input widget.
		/// </summary>
		private void TryAssignInput() {
			if (this.Well == null) {
				return;
			}
			if (_skipInputAssigning) {
				return;
			}
			if (!PlotUtility.HasPlotInputWidget(this.ItemType)) {
				return;
			}
			_selectionWidgets.AssignTarget(this, ItemType);
			// _activeWidget holds whatever TryGetWidget gives back; StyleSelectionButton then
			// styles the button and links hover from that widget.
			_selectionWidgets.TryGetWidget(ItemType, out _activeWidget);
			StyleSelectionButton(ApplicationSettings.Theme.UiStyle);
		}


		private float GraphOffset => this.Well.GraphOffset();

		/// <summary>
		/// Called when input ownership changes. On losing it the widget reference is dropped, and
		/// the restyle detaches the hover link.
		/// </summary>
		public void SetIsUserIndicator(bool isUser) {
			if (!isUser) {
				_activeWidget = null;
			}
			StyleSelectionButton(ApplicationSettings.Theme.UiStyle);
		}

		private ISelectionWidget _activeWidget;


		/// <summary>
		/// Active styling means an input widget is assigned. SubscribeWidget receives null when
		/// none is, which removes the hover link.
		/// </summary>
		internal void StyleSelectionButton(IUiStyle style) {
			if (_activeWidget != null) {
				_changeSelectionButton.SetSelectableColors(SelectableStyle.Active);
			} else {
				_changeSelectionButton.StyleSelectable(style);
			}
			SubscribeWidget(_activeWidget?.Widget);
		}

		public void SetSelection(IEnumerable<IPlotItem> selection, [UsedImplicitly] object parameters) {
			// Uses an array that is already given as one; other sequences are turned into arrays,
			// and null stays null.
			this.SetSelection(selection as IPlotItem[] ?? selection?.ToArray(), parameters);
		}

		private void SetSelection(IPlotItem[] selection, [UsedImplicitly] object parameters) {
			this._rawSelection = selection;

			// Single-item types ignore the passed items and plot their one fixed item, while
			// _rawSelection still keeps what was passed.
			if (PlotUtility.HasSinglePlotItem(ItemType)) {
				var single = PlotUtility.GetSinglePlotItem(ItemType);
				selection = new IPlotItem[] { single };
			}

			// A lone ITrackModelPlotItem stands for a whole preset: its track model, its own
			// selection and its draw options replace the passed selection.
			if (selection != null && selection.Length == 1) {
				var plotModel = selection.GetFirst() as ITrackModelPlotItem;
				if (plotModel != null) {
					SetPlotTrackModel(plotModel.PlotModel.GetModelFromData(this.LogSource));
					selection = plotModel.PlotModel.Selection;
					this.PlotSettings.Apply(plotModel.PlotModel.Options);
				}
			}

			this._selection = selection;
			SelectionParameters = parameters;

			// Only Basic models that allow selection changes take the new input; any other model
			// keeps its own selection.
			var trackModel = this._trackModel as BasicPlotTrackModel;
			if (trackModel != null && _trackModel.CanChangeSelection) {
				trackModel.SetInput(_selection, parameters);
			}

			OnSelectionChanged?.Invoke();

			// Builds the legend's parameter label from the source's input type. Types not listed
			// keep only StyleParameterIndicator set.
			ParameterData GetParameterData() {
				ParameterData data = new ParameterData {
					StyleParameterIndicator = true
				};
				switch (LogSource.Value.InputType) {
					case PlotInputType.GammaByLithotype:
						data.ParameterText = "Gamma";
						break;
					case PlotInputType.LithotypeByCutNumber:
						data.ParameterText = "Cutting count";
						break;
					case PlotInputType.LithotypeByCutSize:
						data.ParameterText = "Cutting diameter (micron)";
						break;
					case PlotInputType.LithotypeByCutSizePercentage:
						data.ParameterText = "Cutting volume";
						break;
					case PlotInputType.GrainSizeByLithotype:
						data.ParameterText = "Grain size";
						break;
					case PlotInputType.MineralByLithotype:
						// Here the parameters name a lithotype, with Bulk as the default. The
						// label uses that text, and its color and a contrasting text color come
						// from the parsed lithotype.
						var withoutMineral = parameters?.ToString() ?? Lithotypes.Bulk.Name;
						Lithotypes.TryParse(withoutMineral, out Lithotype lithotype);
						data.ParameterText = withoutMineral;
						data.ParameterColor = lithotype.Color;
						data.ParameterTextColor = lithotype.Color.GetTintedContrastColor();
						data.StyleParameterIndicator = false;
						break;
				}
				return data;
			}

			_pData = GetParameterData();
			this._inputLegendUi.Init(_selection, _pData);
			RefreshPlotGraphModels();
			Navigation.UiController.RefreshWorldOffset();
		}

		private ParameterData _pData;

		/// <summary>
		/// Counts consecutive RefreshPlotGraphModels attempts that got no graph model.
		/// </summary>
		private int _retryCount;

		/// <summary>
		/// Does nothing without a track model. When the well gives no graph model, the refresh is
		/// scheduled again every 0.2 seconds up to five times; the sixth attempt in a row goes
		/// ahead with a null model and resets the count.
		/// </summary>
		private void RefreshPlotGraphModels() {

			if (_trackModel == null) {
				return;
			}
			_trackRenderer.SetBorderActive(false);
			var graphModel = GetGraphModel();
			if (graphModel == null && _retryCount < 5) {
				_retryCount++;
				Debug.Log($"Retrying RefreshPlotGraphModels: {_retryCount}. Source: {_trackModel?.PlotSource}. Selection: {(_trackModel as BasicPlotTrackModel)?.Selection?.Length}");
				InputHandler.Instance.CallTimer(0.2f, RefreshPlotGraphModels);
				return;
			} else {
				_retryCount = 0;
			}
			
			var basic = _trackModel as BasicPlotTrackModel;
			var multiScale = _trackModel as MultiScalePlotTrackModel;

			// Override settings start from the renderer's current draw state and exist only for
			// Composite and PorPerm sources; other sources get null.
			PlotSettingsDto overrideSettings = GetOverrideSettings(DefaultRenderer?.DrawSettings.GetCurrentState(), Source, Selection?.FirstOrDefault());

			this._trackModel.Settings = overrideSettings;
			var unitTypes = GetScaleEntries().ToArray();
			_trackRenderer.UpdateGraphModel(Well, graphModel, unitTypes, false, overrideSettings);
			// Basic tracks get one legend from their selection and MultiScale tracks get one per
			// item; other track types throw.
			switch (_trackModel.TrackType) {
				case PlotTrackType.Basic:
					_trackRenderer.UpdateSingleLegend(false, basic.Selection);
					break;
				case PlotTrackType.MultiScale:
					_trackRenderer.UpdateMultiLegend(multiScale.Selection);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			_trackRenderer.SetGridDepthInterval(_trackModel.GridDepthIntervalUtmMeters);
			_trackRenderer.SetCrossoverColoring(multiScale?.CrossoverSettings?.Color);
			_trackRenderer.DrawSettings.Apply(_trackModel.Settings);
			// The input legend is rebuilt from the model's selection only while the
			// change-selection button is visible and the track is Basic.
			if (_changeSelectionButton.gameObject.activeSelf && basic != null) {
				_inputLegendUi.Init(basic.Selection, _pData);
			}

			if (_trackRenderer.HasTooltip) {
				SetTooltip(_trackRenderer, true);
			}
			_plotSourceIndicatorUi.SetLayoutType(LayoutType.VerticalFitted);
			SetTheme(ApplicationSettings.Theme.UiStyle);

			// Basic gives one entry, with the unit type of the first selected item and the model's
			// locked scale; MultiScale gives one entry per item with that item's own scale.
			IEnumerable<ScaleDataModel> GetScaleEntries() {
				switch (_trackModel.TrackType) {
					case PlotTrackType.Basic:
						var unitType = Well.GetUnitType(_trackModel.PlotSource, basic.Selection?.FirstOrDefault());
						yield return new ScaleDataModel(unitType, basic.LockedScale);
						break;
					case PlotTrackType.MultiScale:
						foreach (var itemScale in multiScale.Selection) {
							var item = Well.GetUnitType(_trackModel.PlotSource, itemScale.Item);
							yield return new ScaleDataModel(item, itemScale.Scale);
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Suffix added to mineral group names in saved selections; SetSettings strips the last
		/// underscore part again to parse them.
		/// </summary>
		public const string MineralGroupRef = "_group";

		/// <summary>
		/// Gives the strings saved for the raw selection: mineral names, with the group suffix for
		/// groups, and the Symbol for every other item type. Gives nothing when the raw selection
		/// is null.
		/// </summary>
		private IEnumerable<string> formulaRefs() {
			if (this._rawSelection != null) {
			foreach (var item in this._rawSelection) {
					if (Source.ItemType == PlotItemType.Mineral) {
						var name = item.Name;
						var asMineral = item as Mineral;
						if (asMineral.IsGroup) {
							name += MineralGroupRef;
						}
						yield return name;
					} else {
						yield return item.Symbol;
					}
			}
			}
		}

		/// <summary>
		/// The column width is the plot layout width plus the vertical layout's left and right
		/// padding. Example: 100 + 8 + 8 = 116, while the source indicator gets just 100.
		/// </summary>
		private void RefreshWidth() {
			var w = this._plotRendererLayoutRectTr.Width();
			this.RectTr.SetDeltaWidth(w + this._mainVerticalLayout.padding.left + this._mainVerticalLayout.padding.right);
			this._plotSourceIndicatorUi.RectTr().SetDeltaWidth(w);
		}

		/// <summary>
		/// On hover, assigns the renderer to the shared tooltip and passes the selection: Basic
		/// items with their parameters, or MultiScale items without parameters. Leaving the
		/// renderer resets the tooltip.
		/// </summary>
		private void SetTooltip(WellViewBarPlotRenderer plotRenderer, bool isHovered) {
			if (isHovered) {
				var trackModel = _trackModel;
				Tooltip.SetAssignedGraph(plotRenderer);
				switch (trackModel.TrackType) {
					case PlotTrackType.Basic:
						var basicModel = trackModel as BasicPlotTrackModel;
						Tooltip.UpdateSelection(trackModel.PlotSource, basicModel.Selection, basicModel.Parameters);
						break;
					case PlotTrackType.MultiScale:
						var multiModel = trackModel as MultiScalePlotTrackModel;
						Tooltip.UpdateSelection(trackModel.PlotSource, multiModel.Selection.Select(s => s.Item).ToArray(), null);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			} else {
				Tooltip.DisableAndReset();
			}
		}

		/// <summary>
		/// Stores the requested x before KeepInBounds adjusts the rect against the parent;
		/// UpdateAnchors reapplies this stored value later.
		/// </summary>
		protected void TrySetAnchoredPosition(float anchoredPosX) {
			AnchoredPositionX = anchoredPosX;
			RectTr.anchoredPosition = new Vector2(anchoredPosX, RectTr.anchoredPosition.y);
			RectTr.KeepInBounds(this.Parent);
		}

		public void OnPointerEnter(PointerEventData eventData) {
			IsHovered.Value = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			IsHovered.Value = false;
		}

		/// <summary>
		/// Forwards popup edits into the renderer's draw settings and hooks removal. Handlers are
		/// added on every popup open.
		/// </summary>
		private void SubscribeSettings(PlotSettingsPopup optionsPopup) {
			optionsPopup.Alignment.OnChanged += DefaultRenderer.DrawSettings.Alignment.Set;
			optionsPopup.PlotType.OnChanged += DefaultRenderer.DrawSettings.GraphPlotType.Set;
			optionsPopup.Scale.OnChanged += DefaultRenderer.DrawSettings.Scale.Set;
			optionsPopup.OnRemoveClicked += RemoveGraph;
		}

		/// <summary>
		/// Locked scales are saved as one range for Basic and one per item for MultiScale, or null
		/// when the scale is not locked.
		/// </summary>
		public LogGraphModel GetSettings() {
			FloatRange[] rangeClamp = null;
			if (_trackModel?.HasLockedScale ?? false) {
				switch (_trackModel.TrackType) {
					case PlotTrackType.Basic:
						var basic = _trackModel as BasicPlotTrackModel;
						rangeClamp = new[] { basic.LockedScale.Value };
						break;
					case PlotTrackType.MultiScale:
						rangeClamp = (_trackModel as MultiScalePlotTrackModel).Selection.Select(s => s.Scale).ToArray();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}													
			}
			return new LogGraphModel {
				WellboreId = Well.Wellbore.ContentId,
				PositionX = RectTr.anchoredPosition.x,
				Alignment = DefaultRenderer.DrawSettings.Alignment,
				PlotType = DefaultRenderer.DrawSettings.GraphPlotType,
				ScaleType = DefaultRenderer.DrawSettings.Scale,
				plotSource = LogSource.Value,
				Selection = formulaRefs()?.ToArray() ?? new string[0],
				LockedScales = rangeClamp,
				Parameters = SelectionParameters
			};
		}

		private static readonly HashSet<IPlotItem> _settingsSelectionCache = new HashSet<IPlotItem>();

		/// <summary>
		/// Applies the saved draw settings and position, then parses each saved string by item type
		/// into the shared cache. Strings that fail to parse are dropped, and none are parsed when
		/// the item type has no input widget.
		/// </summary>
		public BarPlotGraph SetSettings(LogGraphModel model, bool isUsingUnput) {
			var renderer = DefaultRenderer;

			renderer.DrawSettings.Alignment.Value = model.Alignment;
			renderer.DrawSettings.GraphPlotType.Value = model.PlotType;
			renderer.DrawSettings.Scale.Value = model.ScaleType;
			TrySetAnchoredPosition(model.PositionX);
			// Static and shared by all columns; it is cleared on each call, and being a HashSet it
			// drops duplicate items.
			_settingsSelectionCache.Clear();
			for (var i = 0; i < model.Selection.Length; i++) {
				var s = model.Selection[i];
				if (PlotUtility.HasPlotInputWidget(ItemType)) {
					switch (ItemType) {
						case PlotItemType.TraceElement:
							if (PeriodicTable.TryParse(s, out TraceElement element)) {
								_settingsSelectionCache.Add(element);
							}
							break;
						case PlotItemType.MajorElement:
							if (CuttingsXrfLog.TryParseMolecule(s, out MajorElement majorElement)) {
								_settingsSelectionCache.Add(majorElement);
							}
							break;
						case PlotItemType.Mineral:
							// Example: "Calcite_group" splits into "Calcite" and "group";
							// everything but the last part is joined back, giving "Calcite" parsed
							// as a group.
							var asGroup = s.EndsWith(MineralGroupRef);
							if (asGroup) {
								var split = s.Split('_');
								s = string.Join("_", split.Take(split.Length - 1));
							}
							if (Mineralogy.TryParseByName(s, asGroup, out Mineral mineral)) {
								_settingsSelectionCache.Add(mineral);
							}
							break;
						case PlotItemType.Lithotype:
							if (Lithotypes.TryParse(s, out Lithotype lithotype)) {
								_settingsSelectionCache.Add(lithotype);
							}
							break;
						case PlotItemType.RatioElement:
							if (ElementRatios.TryParseRatioElement(s, out ElementRatio ratioElement)) {
								_settingsSelectionCache.Add(ratioElement);
							}
							break;
						case PlotItemType.PorPerm:
							if (PorPermLibrary.TryParse(s, out PorPermElement porPerm)) {
								_settingsSelectionCache.Add(porPerm);
							}
							break;
						case PlotItemType.Composite:
							// The test spans every token of all saved strings, not only s. When
							// all tokens are resistivities, one resistivity base built from the
							// log's available resistivity items is added instead of parsing s.
							if (model.Selection.SelectMany(s => s.Split(',').Select(a => a.Trim())).ToArray().All(CompositeLibrary.IsResistivity)) {
								var fileData = Well.GetPlotMetaData(model.plotSource, false) as CompositeLog;
								var compositeResistivities = fileData?.AvailableItems().Where(i => CompositeLibrary.IsResistivity(i.Symbol))
									.ToArray();
								if (compositeResistivities != null) {
									var resistivityBase = CompositeLibrary.ResistivityBase(compositeResistivities);
									_settingsSelectionCache.Add(resistivityBase);
								}
							} else {
								if (CompositeLibrary.TryParse(s, model.LockedScales, out CompositeItem compositeItem)) {
									_settingsSelectionCache.Add(compositeItem);
								}
							}
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
			
			// Parameters are set here, and the call below passes them on, so SelectionParameters
			// and the parameter legend text keep the saved parameters.
			SelectionParameters = model.Parameters;
			SetSelection(_settingsSelectionCache.ToArray(), model.Parameters);

			if (isUsingUnput) {
				TryAssignInput();
			}
			// Redraw is scheduled through the input handler rather than run here.
			InputHandler.Instance.CallNextFrame(RedrawAllPlots, 5);
			return this;
		}

		/// <summary>
		/// Drops the model, selections and callbacks, and stops following the well's offset; Well
		/// itself stays assigned.
		/// </summary>
		public void Clear() {
			_trackModel = null;
			_selection = null;
			_rawSelection = null;
			OnSelectionChanged = null;
			OnRemove = null;
			if (Well != null) {
				Well.OnWorldOffsetChanged -= this.UpdateAnchors;
			}

			_trackRenderer.Clear();
		}

		public void SetDynmicScaling() {
			_trackRenderer.SetDynamicScaling();
		}

		/// <summary>
		/// Locks the range from 0 to the given scale.
		/// </summary>
		public void SetLockedScale(float scale) {
			_trackRenderer.SetLockedScale(new FloatRange(0, scale));
		}

		public void RedrawAllPlots() {
			_trackRenderer.Dirty();
		}

		public PlotSettings PlotSettings => DefaultRenderer?.DrawSettings;

		[UsedImplicitly]
		private void OnDestroy() {
			Well.GraphsForOffset.Remove(this);
		}

		/// <summary>
		/// Composite without an item gives null. Composite forces a line plot, and a logarithmic
		/// scale for combo resistivities. PorPerm is logarithmic only for the best horizontal
		/// permeability and linear otherwise. All other item types give null.
		/// </summary>
		private static PlotSettingsDto GetOverrideSettings(PlotSettingsDto currentSettings, PlotSource source, IPlotItem item) {
			currentSettings = currentSettings ?? PlotSettingsDto.Default;
			switch (source.ItemType) {
				case PlotItemType.Composite:
					if (item == null) {
						return null;
					}
					currentSettings.GraphPlotType = GraphPlotType.Line;
					if (CompositeLibrary.LockedResistivities.Combo.Contains(item)) {
						currentSettings.Scale = GraphScaleType.Logarithmic;
					}
					return currentSettings;
				case PlotItemType.PorPerm:
					if (item != null && item.Equals(PorPermLibrary.BestHorizontalPermeability)) {
						currentSettings.Scale = GraphScaleType.Logarithmic;
					} else {
						currentSettings.Scale = GraphScaleType.Linear;
					}
					return currentSettings;
				default:
					return null;
			}
		}

		/// <summary>
		/// Logs any exception and returns null, which sends RefreshPlotGraphModels into its retry
		/// path.
		/// </summary>
		private IGraphModel GetGraphModel() {
			try {
				return this.Well?.GetGraphModel(this._trackModel);
			} catch (Exception e) {
				Debug.LogError(e);
				return null;
			}
		}
	}
}
