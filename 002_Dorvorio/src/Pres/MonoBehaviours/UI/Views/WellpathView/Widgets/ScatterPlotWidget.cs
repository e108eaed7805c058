/*
 * Plots one well log value against another for a single well as a scatter of points, coloured by
 * depth or by welltop, with axis ticks, a unit-maximum ratio guide and per-axis averages. BaseInit
 * wires the inputs and event handlers once, and InitScatterPlot then binds a well and its two log
 * sources; BaseInit must come first. Source changes, scale edits, welltop range changes and
 * colouring changes all go through DirtyRedraw, which schedules Redraw for the next frame. Redraw
 * filters the rows into static caches shared by every instance, then draws and clears them again.
 * GetSettings and SetSettings turn the widget state into a ScatterPlotModel and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Michsky.UI.ModernUIPack;
using Gradient = UnityEngine.Gradient;
using Graphic = UnityEngine.UI.Graphic;
using Image = UnityEngine.UI.Image;
using Material = UnityEngine.Material;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
	public class ScatterPlotWidget : UiWidget
	{
		/// <summary>
		/// Axis range mode shared by both axes. BaseInit subscribes DirtyRedraw to it. The mode
		/// dropdown's index is cast straight to this enum, so the order of the dropdown options
		/// must match the enum order.
		/// </summary>
		public readonly SWatchable<AxisScaleType> ScaleType = new SWatchable<AxisScaleType>(AxisScaleType.RelativeFit);
		/// <summary>
		/// Set by InitScatterPlot and null before that; GetColorAtDepth returns a clear colour
		/// while it is null.
		/// </summary>
		public WellpathViewer Well { get; private set; }
		/// <summary>
		/// Exposes each axis input as a selection target; Redraw also reads the first selected
		/// item's symbol from these for the average text.
		/// </summary>
		public ISelectionTarget TargetX => _xAxis.PlotInput;
		public ISelectionTarget TargetY => _yAxis.PlotInput;

		[SerializeField] private TMP_Text _wellLabel;
		[Space]
		[SerializeField] private RoundedRect _bg;
		[SerializeField] private PrimitiveCanvas _gridCanvas;
		[SerializeField] private PrimitiveCanvas _plotCanvas;
		[SerializeField] private RectTransform _labelsContainer;
		[Space]
		[SerializeField] private Components.WelltopInput.WelltopInput _welltopDropdown;
		[Space]
		[SerializeField] private TMP_Text _origoLabel;
		[SerializeField] private TMP_Text _plotHint;
		[Space]
		[Header("X axis")]
		[SerializeField] private AxisComponents _xAxis;
		[Header("Y axis")]
		[SerializeField] private AxisComponents _yAxis;

		[Header("Depth/color legend")]
		[SerializeField] private EventTrigger _coloringHoverTrigger;
		[SerializeField] private Button _coloringSettingsButton;
		[SerializeField] private EventTrigger _coloringSettingTrigger;
		[SerializeField] private FadeableElement _coloringSettingFader;
		[SerializeField] private Image _noColoringBg;
		[SerializeField] private UIGradient _depthGradientTop;
		[SerializeField] private UIGradient _depthGradientBottom;
		[SerializeField] private PrimitiveCanvas _welltopCanvas;
		[SerializeField] private TMP_Text _noDataInRangeText;
		[Space]
		[SerializeField] private TMP_Text _topDepthLabel;
		[SerializeField] private TMP_Text _bottomDepthLabel;
		[Space]
		[SerializeField] private TMP_Dropdown _axisScaleDropdown;
		[Space]
		[SerializeField] private TMP_Text[] _text;
		[SerializeField] private TMP_Text[] _textFaded;
		[SerializeField] private Image[] _borders;
		[SerializeField] private Image[] _axisBg;

		[Header("Sprites")]
		[SerializeField] private Sprite _topInputShape;
		[SerializeField] private Sprite _bottomInputShape;

		[Header("Prefabs")]
		[SerializeField] private TMP_Text _labelPrefab; 

		/// <summary>
		/// Per-axis custom maximum and linear/log mode. They are kept apart from the UI components
		/// and written to ScatterPlotModel by GetSettings.
		/// </summary>
		private readonly AxisSettings _xAxisSettings = new AxisSettings(Axis.X);
		private readonly AxisSettings _yAxisSettings = new AxisSettings(Axis.Y);
		
		/// <summary>
		/// Tick label pool created in BaseInit. Released labels are only deactivated, and AddLabel
		/// reactivates them.
		/// </summary>
		private Pool<TMP_Text> _labelsPool;
		/// <summary>
		/// Labels shown by the latest Redraw. They go back to the pool at the start of every Redraw
		/// and are restyled on theme change.
		/// </summary>
		private readonly HashSet<TMP_Text> _activeLabels = new HashSet<TMP_Text>();

		/// <summary>
		/// Decides whether the welltop dropdown is shown, whether welltop colouring entries appear
		/// in the menu, and whether the dropdown gets a depth filter.
		/// </summary>
		private bool _hasWelltopSources;

		/// <summary>
		/// WelltopSource is only kept when a non-empty source is given; otherwise SetColoring falls
		/// back to Depth.
		/// </summary>
		private ColoringType _coloring = ColoringType.Depth;
		private PlotSource _coloringWelltopSource;

		/// <summary>
		/// Cleared by OnSourceChanged when either axis source is a PorPerm item, which suppresses
		/// the ratio guide polygon and line.
		/// </summary>
		private bool _drawFormulaLine = true;

		private Color _gridColor;
		private Color _ratioColor, _ratioMarginColor;
		private Color _plotColorPlain;
		private Gradient _plotColorGradient;

		private OptionsPopup _optionsPopup;
		/// <summary>
		/// True while the user's text for that axis ends in '.' or ','. Redraw then leaves the
		/// field untouched so a half-typed decimal is not overwritten.
		/// </summary>
		private bool _endsInCommaX;
		private bool _endsInCommaY;
		/// <summary>
		/// Raised by Redraw before it writes the scale fields, so the resulting onValueChanged call
		/// into SetAxisScale does not switch the mode to Custom. SetAxisScale schedules its reset
		/// for the next frame.
		/// </summary>
		private bool _ignoreCustomAxisScaling;

		/// <summary>
		/// Static and shared by all instances; SetColorOptions clears and rebuilds it each time the
		/// menu opens.
		/// </summary>
		private static readonly List<IMenuRow> _menuCache = new List<IMenuRow>();

		/// <summary>
		/// Depth range of the X log. Changes run OnSourceChanged, which re-filters the welltop
		/// dropdown.
		/// </summary>
		private readonly SWatchable<FloatRange> _logDepthRange = new SWatchable<FloatRange>();
		/// <summary>
		/// Range of the selected welltop, or the whole well's absolute depth range when none is
		/// selected. Changes trigger a redraw.
		/// </summary>
		private readonly SWatchable<FloatRange> _welltopDepthRange = new SWatchable<FloatRange>();
		/// <summary>
		/// Intersection of the log range and the welltop range; only rows inside it are plotted.
		/// Changes refresh the legend.
		/// </summary>
		private readonly SWatchable<FloatRange> _drawRange = new SWatchable<FloatRange>();

		/// <summary>
		/// Row caches shared by every instance. Redraw fills them and clears them again within one
		/// call, so they hold no data outside Redraw.
		/// </summary>
		private static readonly List<double> _depthCache = new List<double>();
		private static readonly List<double> _xCache = new List<double>();
		private static readonly List<double> _yCache = new List<double>();

		protected override UiWidget InitWidget()
		{
			return this;
		}

		/// <summary>
		/// One-time setup: hooks both axis inputs, the scale fields and the watchables to the
		/// redraw path, builds the label pool and applies the theme. Each foreach iteration has its
		/// own axis variable, so each lambda targets its own axis.
		/// </summary>
		public ScatterPlotWidget BaseInit(	OptionsPopup optionsPopup,
											CuttingsPlotSourcePopup cuttingsPlotSourcePopup,
											GenericPlotSourcePopup plotSourcePopup,
											SelectionWidgets selectionWidgets)
		{
			InitBase();
			_optionsPopup = optionsPopup;
			optionsPopup.AddTrigger(_coloringSettingTrigger, SetColorOptions);
			_xAxis.PlotInput.InitBase(Axis.X, cuttingsPlotSourcePopup, plotSourcePopup, selectionWidgets);
			_yAxis.PlotInput.InitBase(Axis.Y, cuttingsPlotSourcePopup, plotSourcePopup, selectionWidgets);
			_xAxis.PlotInput.OnDataChanged += DirtyRedraw;
			_yAxis.PlotInput.OnDataChanged += DirtyRedraw;
			_xAxis.PlotInput.LogSource.OnValueChanged += OnSourceChanged;
			_yAxis.PlotInput.LogSource.OnValueChanged += OnSourceChanged;

			foreach (AxisComponents axis in new[] {_xAxis, _yAxis})
			{
				axis.ScaleTypeDropdown.SetOptions(new[] {"Linear", "Logarithmic"});
				// The option index is cast to GraphScaleType, so "Linear" and "Logarithmic" must
				// stay in that enum's order.
				axis.ScaleTypeDropdown.onValueChanged.AddListener(index => SetAxisScaleType(axis.Axis, (GraphScaleType) index));
				TMP_InputField scaleInput = axis.ScaleInputField;
				scaleInput.contentType = TMP_InputField.ContentType.Custom;
				// Decimal-only input, capped at 12 characters; SetAxisScale still parses
				// leniently.
				scaleInput.onValidateInput = InputValidation.DecimalValidation;
				scaleInput.characterLimit = 12;
			}

			_xAxis.ScaleInputField.onValueChanged.AddListener(t => SetAxisScale(t, Axis.X));
			_yAxis.ScaleInputField.onValueChanged.AddListener(t => SetAxisScale(t, Axis.Y));

			_logDepthRange.OnValueChanged += OnSourceChanged;
			_welltopDepthRange.OnValueChanged += DirtyRedraw;
			_drawRange.OnValueChanged += RefreshDepthLegend;
			ScaleType.OnValueChanged += DirtyRedraw;
			_axisScaleDropdown.SetOptions(new[] {"Best fit", "Log max value", "Full scale", "Custom"});
			_axisScaleDropdown.onValueChanged.AddListener(index => ScaleType.Value = (AxisScaleType) index);
			
			_plotColorGradient = new Gradient();

			_topDepthLabel.gameObject.SetActive(false);
			_bottomDepthLabel.gameObject.SetActive(false);
			// Release hides a label; the get callback does nothing because AddLabel activates the
			// label after placing it.
			void ReleaseLabel(TMP_Text t) => t.gameObject.SetActive(false);
			_depthGradientTop.EffectGradient = new Gradient();
			_depthGradientBottom.EffectGradient = new Gradient();
			_labelsPool = new Pool<TMP_Text>(() =>
			{
				var label = UnityEngine.Object.Instantiate(_labelPrefab, _labelsContainer);
				label.StyleText();
				label.SetAlpha(0.5f);
				return label;
			},
				t => { },
				ReleaseLabel);
			// Must run after the gradient objects above exist, because SetTheme2 writes keys into
			// them.
			SetTheme2(ApplicationSettings.Theme.UiStyle);

			return this;
		}

		/// <summary>
		/// Binds the widget to a well: it resolves each requested source to the closest log the
		/// well has and sets both axis inputs. Both inputs are initialised with the X source's file
		/// source string. It then sets up the welltop dropdown if there are sources, starts with
		/// the whole well range and depth colouring, and hides the colouring settings until
		/// hovered.
		/// </summary>
		public void InitScatterPlot(WellpathViewer well, PlotSource plotSourceX, PlotSource plotSourceY, bool targetInputX, bool targetInputY)
		{
			Well = well;
			_wellLabel.text = well.Wellbore.Name;
			plotSourceX = well.GetClosestLogSource(plotSourceX);
			plotSourceY = well.GetClosestLogSource(plotSourceY);
			string source = plotSourceX.FileData.Source;
			_xAxis.PlotInput.Init(well, source);
			_yAxis.PlotInput.Init(well, source);
			_xAxis.PlotInput.SetLogSource(plotSourceX, targetInputX);
			_yAxis.PlotInput.SetLogSource(plotSourceY, targetInputY);
			// Materialised once to test for content; the dropdown gets its own fresh array.
			var welltopSources = well.WelltopSources.ToArray();
			_hasWelltopSources = welltopSources.HasContent();
			_welltopDropdown.transform.parent.gameObject.SetActive(_hasWelltopSources);
			if (_hasWelltopSources)
			{
				_welltopDropdown.InitWithSourceSelection(well.Wellbore, well.WelltopSources.ToArray());
				_welltopDropdown.OnValueChanged = SetWelltop;
			}
			
			// Sets the welltop range to the whole well, which also schedules the first redraw.
			SetAllWelltops();
			SetColoring(ColoringType.Depth);
			_coloringHoverTrigger.SetHoverEvents(_coloringSettingFader.SetVisible);
			_coloringSettingFader.HideImmediate();
		}

		#region Theme

		/// <summary>
		/// Applies the UI style to every element and rebuilds the colour scales. The plot gradient
		/// runs red at 0, purple at 0.5 and blue at 1. The legend is split into two gradients that
		/// share purple where they meet, matching that three-stop scale. It ends with a redraw so
		/// the points pick up the new colours.
		/// </summary>
		protected override void SetTheme2(IUiStyle style)
		{
			_wellLabel.StyleText();
			_bg.color = style.UiMedium;

			foreach (AxisComponents axis in new[] {_xAxis, _yAxis})
			{
				axis.ScaleTypeDropdown.StyleDropdown(style, DropdownStyle.Secondary);
				axis.PlotInput.SetTheme(style);
				axis.AveregeText.StyleText();
				axis.AveregeText.color = style.UiYellow;
			}
			_xAxis.PlotInput.TopBgShape.sprite = _bottomInputShape;
			_xAxis.PlotInput.BottomBgShape.sprite = _topInputShape;
			_yAxis.PlotInput.TopBgShape.sprite = _topInputShape;
			_yAxis.PlotInput.BottomBgShape.sprite = _bottomInputShape;
			// Grid, ratio line and ratio margin are blends of the background toward the icon
			// colour at 0.2, 0.5 and 0.1, so the margin fill is the faintest.
			_gridColor = Color.Lerp(style.UiMedium, style.IconColor, 0.2f);
			_ratioColor = Color.Lerp(style.UiMedium, style.IconColor, 0.5f);
			_ratioMarginColor = Color.Lerp(style.UiMedium, style.IconColor, 0.1f);
			_gridColor = Color.Lerp(style.UiMedium, style.IconColor, 0.2f);
			_plotColorPlain = style.IconColor;
			var red = style.UiRed;
			var purple = 146.ToUnityColor(46, 239);
			var blue = style.UiBlue;

			_axisScaleDropdown.StyleDropdown(style, DropdownStyle.Secondary);
			_coloringSettingsButton.StyleSelectable(style, DropdownStyle.Regular);
			_plotColorGradient.SetKeys(
				new[]
				{
					new GradientColorKey(red, 0f),
					new GradientColorKey(purple, 0.5f),
					new GradientColorKey(blue, 1f)
				},
				new[]
				{
					new GradientAlphaKey(1f, 0f),
					new GradientAlphaKey(1f, 1f)
				});

			_depthGradientTop.EffectGradient.SetKeys(
				new[]
				{
					new GradientColorKey(red, 1f),
					new GradientColorKey(purple, 0f)
				},
				new[]
				{
					new GradientAlphaKey(1f, 0f),
					new GradientAlphaKey(1f, 1f)
				});
			_depthGradientBottom.EffectGradient.SetKeys(
				new[]
				{
					new GradientColorKey(purple, 1f),
					new GradientColorKey(blue, 0f)
				},
				new[]
				{
					new GradientAlphaKey(1f, 0f),
					new GradientAlphaKey(1f, 1f)
				});

			_text.StyleText();
			foreach (var border in _borders)
				border.color = style.IconColor.Alpha(0.5f);
			_topDepthLabel.StyleText();
			_bottomDepthLabel.StyleText();
			// The end labels take a contrast tint of the plot colour at the top and bottom of the
			// draw range, so they stay readable over the legend.
			_topDepthLabel.color = GetColorAtDepth(_drawRange.Value.From).GetTintedContrastColor();
			_bottomDepthLabel.color = GetColorAtDepth(_drawRange.Value.To).GetTintedContrastColor();
			_welltopDropdown.SetTheme(style, DropdownStyle.Regular);
			const float alpha = 0.5f;
			// Covers both pooled tick labels and the fixed faded texts; alpha 0.5 matches the
			// value given when the pool creates a label.
			foreach (var label in _activeLabels.Union(_textFaded))
			{
				label.StyleText();
				label.SetAlpha(alpha);
			}

			foreach (Image image in _axisBg)
				image.color = style.UiDark;

			foreach (TMP_InputField axisInput in new[] {_xAxis.ScaleInputField, _yAxis.ScaleInputField})
				axisInput.StyleInputField(style, false);

			_plotHint.StyleText();

			DirtyRedraw();
		}

		/// <summary>
		/// Rebuilds the colouring menu each time its trigger fires: single colour, depth gradient,
		/// and, when the well has welltop sources, one entry per source after a separator.
		/// </summary>
		private void SetColorOptions()
		{
			_menuCache.Clear();
			_menuCache.Add(new MenuRowText("Coloring options", MenuRowTextType.Header));
			_menuCache.Add(new LabeledAction("Single color", () => SetColoring(ColoringType.None)));
			_menuCache.Add(new LabeledAction("Gradient depth coloring", () => SetColoring(ColoringType.Depth)));
			if (_hasWelltopSources)
			{
				_menuCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));
				foreach (var source in Well.WelltopSources)
				{
					var name = PlotSource.FormatSourceShort(source) + ": " + source.ItemType.Name();
					// The closure captures this iteration's source, so each entry colours by its
					// own welltop source.
					_menuCache.Add(new LabeledAction(name, () => SetColoring(ColoringType.WelltopSource, source)));
				}
			}
			_optionsPopup.Init(_menuCache.ToArray(), alignment: Alignment.Right, width: 130);
		}

		#endregion
		
		/// <summary>
		/// Resolves a point's colour for the current mode. In Depth mode the draw range is mapped
		/// onto 0 to 1 of the plot gradient, so with a 1000–2000 m range, 1000 m gets the red key
		/// and 2000 m the blue key. In WelltopSource mode the first welltop containing the depth
		/// wins, and grey is used when none does.
		/// </summary>
		private Color GetColorAtDepth(float depth)
		{
			if (Well == null) return Color.clear;
			switch (_coloring)
			{
				case ColoringType.None: return _plotColorPlain;

				case ColoringType.Depth:
				{
					// A zero draw range means no log range has been set yet, so there is nothing
					// to remap over.
					if (_drawRange.Value == FloatRange.Zero) return _plotColorPlain;
					return _plotColorGradient.Evaluate(FloatRange.RemapValueFixed(_drawRange.Value, FloatRange.One, depth));
				}
				
				case ColoringType.WelltopSource:
				{
					foreach (var welltop in Well.Metadata.GetWelltopsBySource(_coloringWelltopSource))
					{
						if (welltop.DepthRange.Includes(depth))
							return welltop.Color;
					}
					Debug.Log($"Can't find welltop for depth {depth}");
					return Color.grey;
				}
				// Any other colouring value throws ArgumentOutOfRangeException.
				default: throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Does not redraw at once; it schedules Redraw for the next frame under an id built from
		/// this widget's instance id.
		/// </summary>
		private void DirtyRedraw()
		{
			InputHandler.Instance.CallNextFrameId($"ScatterPlot_refresh_{gameObject.GetInstanceID()}", Redraw);
		}

		/// <summary>
		/// Clears both canvases, labels and averages and draws the two axis lines in the canvas's
		/// 0–1 space. It then stops early when an axis has no selection or metadata, when the log
		/// depth ranges differ, when no rows survive filtering, or when either axis maximum is not
		/// positive. Otherwise it draws the ratio guide, ticks, labels and points, and fills in the
		/// averages.
		/// </summary>
		private void Redraw()
		{
			_gridCanvas.Clear();
			_plotCanvas.Clear();
			_activeLabels.ReturnToPoolAndClear(_labelsPool);
			_xAxis.AveregeText.text = string.Empty;
			_yAxis.AveregeText.text = string.Empty;
			var lineStyle = new StrokeStyle(_gridColor, scale: 0.5f, scaleMode: StrokeScaleMode.Absolute);
			_gridCanvas.DrawLine(Vector2.zero, Vector2.up, lineStyle);
			_gridCanvas.DrawLine(Vector2.zero, Vector2.right, lineStyle);

			// Returning here still leaves the axis lines drawn.
			if (_xAxis.PlotInput.Selected == null || _yAxis.PlotInput.Selected == null)
			{
				print("ScatterPlotWidget.Redraw: both axes needs a selection");
				return;
			}

			//retrieve data and run checks
			var xMetaData = Well.GetPlotMetaData(_xAxis.PlotInput.LogSource, false);
			var yMetaData = Well.GetPlotMetaData(_yAxis.PlotInput.LogSource, false);
			if (xMetaData == null || yMetaData == null)
			{
				Debug.Log("Missing plot data. \n" +
				          $"X: {_xAxis.PlotInput.LogSource}\n" +
				          $"Y: {_yAxis.PlotInput.LogSource}");
				return;
			}

			// Rows from the two logs are only index-aligned when both the count and the depth
			// range agree; the X log's depths are then used for both.
			bool depthRangesMatch = xMetaData.RowCount == yMetaData.RowCount &&
			                        xMetaData.DepthRange == yMetaData.DepthRange;
			double[] depthValues = xMetaData.DepthValues;

			// Writing these watchables runs OnSourceChanged and RefreshDepthLegend. For example, a
			// log spanning 500–3000 m with a welltop at 1200–1500 m gives a draw range of
			// 1200–1500 m.
			_logDepthRange.Value = xMetaData.DepthRange;
			_drawRange.Value = _logDepthRange.Value.Intersection(_welltopDepthRange);
			_topDepthLabel.text = _drawRange.Value.From.FormatComma() + "m";
			_bottomDepthLabel.text = _drawRange.Value.To.FormatComma() + "m";
			_plotHint.gameObject.SetActive(!depthRangesMatch);
			// Scale fields and depth labels only make sense for aligned logs, so they are hidden
			// together with showing the hint.
			foreach (var obj in new[]
			         {
				         _xAxis.ScaleContent.gameObject, _yAxis.ScaleContent.gameObject, _topDepthLabel.gameObject,
				         _bottomDepthLabel.gameObject
			         })
				obj.SetActive(depthRangesMatch);

			//stop here if log depth-ranges don't match
			if (!depthRangesMatch)
			{
				_plotHint.text = $"Log depth-ranges doesn't match.\nThis is not yet supported";
				print("ScatterPlotWidget.Redraw: " + _plotHint.text);
				return;
			}

			//do operations on data-array and cache values that are relevant for drawing
			var xWellValues = Well.GetValues(_xAxis.PlotInput.LogSource, _xAxis.PlotInput.Selected, _xAxis.PlotInput.SelectionParameters);
			var yWellValues = Well.GetValues(_yAxis.PlotInput.LogSource, _yAxis.PlotInput.Selected, _yAxis.PlotInput.SelectionParameters);
			ClearCacheLists();
			bool customScale = ScaleType.Value == AxisScaleType.Custom;

			// Keeps a row only if neither value is the log's null marker and its depth is inside
			// the draw range. In Custom mode it also drops rows where either value exceeds that
			// axis's custom maximum. The three caches are appended together, so index i refers to
			// the same row in each.
			for (var i = 0; i < depthValues.Length; i++)
			{
				double rowValue = xWellValues[i];
				double colValue = yWellValues[i];

				if (xMetaData.IsNull(rowValue)) continue;
				if (yMetaData.IsNull(colValue)) continue;
				double depthValue = depthValues[i];
				if (!_drawRange.Value.Includes((float)depthValue)) continue;
				if (customScale)
				{
					if (rowValue > _xAxisSettings.CustomScale ||
					    colValue > _yAxisSettings.CustomScale)
					{
						continue;
					}
				}

				_depthCache.Add(depthValue);
				_xCache.Add(xWellValues[i]);
				_yCache.Add(yWellValues[i]);
			}

			var valuesInRange = _xCache.Count > 0;

			_noDataInRangeText.gameObject.SetActive(!valuesInRange);
			if (!valuesInRange)
			{
				// The message text is only replaced when a welltop is selected; otherwise the
				// previous text stays.
				var welltop = _welltopDropdown.SelectedWelltop;
				if (welltop != null)
					_noDataInRangeText.text = $"No data in selected range\n{welltop.Name}:\n{welltop.DepthRange}";
				return;
			}

			// Chooses the axis end value. FullScale falls back to LogMaxValue when the unit has no
			// fixed maximum. LogMaxValue takes the maximum over the whole log rather than only the
			// filtered rows. RelativeFit uses the filtered cache for that axis, and Custom uses
			// the typed value.
			double GetMax(ScatterPlotInputTarget axis)
			{
				var scaleType = ScaleType.Value;
				if (scaleType == AxisScaleType.FullScale && !Well.GetUnitType(axis.Source, axis.Selected).HasMaxValue()) { scaleType = AxisScaleType.LogMaxValue; }
				switch (scaleType)
				{
					case AxisScaleType.FullScale: return Well.GetUnitType(axis.Source, axis.Selected).UnitMaxValue();
					case AxisScaleType.LogMaxValue: return Well.GetValues(axis.LogSource, axis.Selected, axis.SelectionParameters).Max();
					case AxisScaleType.RelativeFit:
						switch (axis.Axis)
						{
							case Axis.X: return _xCache.Max();
							case Axis.Y: return _yCache.Max();
							default: throw new ArgumentOutOfRangeException();
						}
					case AxisScaleType.Custom: return GetAxisSettings(axis.Axis).CustomScale;
					default: throw new ArgumentOutOfRangeException();
				}
			}

			// Linear mode asks for about five rounded ticks over 0 to max. Log mode yields powers
			// of ten from 1e-5 up to and including the first one not below max. For max 250 that
			// is nine ticks from 1e-5 to 1000, so the last tick can exceed max.
			float[] GetGridTicks(float maxValue, Axis axis)
			{
				IEnumerable<float> GetLogarithmicTicks()
				{
					int pow = -5;
					float value = 0f;
					while (value < maxValue)
					{
						value = Mathf.Pow(10f, pow);
						pow++;
						yield return value;
					}
				}

				switch (GetAxisSettings(axis).ScaleType)
				{
					case GraphScaleType.Linear:
						int tickCount = 5;
						return GraphTools.GetRoundedTicks(FloatRange.One * maxValue, tickCount);
					case GraphScaleType.Logarithmic:
						return GetLogarithmicTicks().ToArray();
					default: throw new ArgumentOutOfRangeException();
				}
			}

			// Places a pooled label at a normalized position along one axis. Positions at or below
			// zero are skipped, so the origin gets no tick label.
			void AddLabel(Axis axis, float position, string text)
			{
				if (position <= 0f) return;
				var label = _labelsPool.Get();
				_activeLabels.Add(label);
				label.text = text;
				Vector2 anchor = (axis == Axis.X ? Vector2.right : Vector2.up) * position;
				label.rectTransform.SetAnchors(anchor, false);
				label.rectTransform.anchoredPosition = Vector2.zero;
				label.gameObject.SetActive(true);
			}

			float maxX = (float)GetMax(_xAxis.PlotInput);
			float maxY = (float)GetMax(_yAxis.PlotInput);

			// Also rejects NaN, because any comparison with NaN is false.
			if (!(maxX > 0 && maxY > 0)) return;

			//get case-sensitive values
			var gridTicksX = GetGridTicks(maxX, Axis.X);
			var gridTicksY = GetGridTicks(maxY, Axis.Y);
			bool isNotCustom = !(ScaleType.Value == AxisScaleType.Custom);
			// Outside Custom mode the axis ends on the last tick, so the grid finishes on a round
			// value. In Custom mode it ends exactly at the typed value.
			float maxTickX = isNotCustom ? gridTicksX.LastOrDefault() : maxX;
			float maxTickY = isNotCustom ? gridTicksY.LastOrDefault() : maxY;
			var unitTypeX = Well.GetUnitType(_xAxis.PlotInput.Source, _xAxis.PlotInput.Selected);
			var unitTypeY = Well.GetUnitType(_yAxis.PlotInput.Source, _yAxis.PlotInput.Selected);
			// The field writes below raise onValueChanged; this flag keeps them from being treated
			// as user edits.
			_ignoreCustomAxisScaling = true;
			if (!_endsInCommaX) _xAxis.ScaleInputField.text = maxTickX.AutoFormatValue();
			if (!_endsInCommaY) _yAxis.ScaleInputField.text = maxTickY.AutoFormatValue();
			GameObject currentInput = EventSystem.current.currentSelectedGameObject;
			// If the user is typing in a scale field, the caret is moved back to the end after the
			// text is rewritten.
			if (currentInput == _xAxis.ScaleInputField.gameObject) _xAxis.ScaleInputField.MoveTextEnd(true);
			if (currentInput == _yAxis.ScaleInputField.gameObject) _yAxis.ScaleInputField.MoveTextEnd(true);
			_xAxis.ScaleUnitText.text = unitTypeX.Symbol();
			_yAxis.ScaleUnitText.text = unitTypeY.Symbol();
			// The unit symbol just changed, so the field's row layout is rebuilt now rather than
			// on the next layout pass.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_xAxis.ScaleInputField.transform.parent.RectTr());
			LayoutRebuilder.ForceRebuildLayoutImmediate(_yAxis.ScaleInputField.transform.parent.RectTr());
			const float offset = 0.8f;
			// The ratio guide runs from the origin to each unit's maximum, relative to the axis
			// end. With unit maximum 100 and axis end 200 on both axes the ratio is (0.5, 0.5),
			// and the 0.8 offset gives margin corners (0.4, 0.5) and (0.5, 0.4). Units without a
			// maximum use the axis end, giving the corner (1, 1).
			float line10TargetX = unitTypeX.HasMaxValue() ? unitTypeX.UnitMaxValue() : maxTickX;
			float line10TargetY = unitTypeY.HasMaxValue() ? unitTypeY.UnitMaxValue() : maxTickY;
			var formulaRatio = new Vector2(
				line10TargetX / maxTickX,
				line10TargetY / maxTickY);
			var line10Top = new Vector2(formulaRatio.x * offset, formulaRatio.y);
			var line10Bottom = new Vector2(formulaRatio.x, formulaRatio.y * offset);
			bool drawMaxValueFormula = formulaRatio != Vector2.zero || line10Top != Vector2.zero ||
			                           line10Bottom != Vector2.zero;
			// Ticks and labels are also drawn only inside this branch.
			if (drawMaxValueFormula)
			{
				if (_drawFormulaLine)
				{
					_gridCanvas.DrawPolygon(
						new[]
						{
							Vector2.zero,
							line10Top,
							formulaRatio,
							line10Bottom,
							Vector2.zero
						},
						_ratioMarginColor, lineStyle);
					// lineStyle keeps this colour afterwards, so when the guide is drawn the tick
					// lines below use the ratio colour as well.
					lineStyle.color = _ratioColor;
					_gridCanvas.DrawLine(Vector2.zero, formulaRatio, lineStyle);
				}

				//draw ticks and labels
				foreach (float value in gridTicksX)
				{
					// Turns the tick value into a 0–1 canvas position for the axis's linear or log
					// mode, relative to the axis end.
					float pos = value.TransformValueByScaleType(maxTickX, _xAxisSettings.ScaleType);
					_gridCanvas.DrawLine(
						new Vector2(pos, 0),
						new Vector2(pos, 1),
						lineStyle);
					AddLabel(Axis.X, pos, value.AutoFormatValue());
				}

				foreach (float value in gridTicksY)
				{
					float pos = value.TransformValueByScaleType(maxTickY, _yAxisSettings.ScaleType);
					_gridCanvas.DrawLine(
						new Vector2(0, pos),
						new Vector2(1, pos),
						lineStyle);
					AddLabel(Axis.Y, pos, value.AutoFormatValue());
				}
			}

			const float rotation = 45;
			// A point size of about two pixels, expressed in the canvas's normalized units; the
			// 45° rotation draws the squares as diamonds.
			float width = 2 / _plotCanvas.rectTransform.Width();

			var pointStyle = new StrokeStyle(Color.white, scale: 1, scaleMode: StrokeScaleMode.Absolute);

			//draw plots
			for (int i = 0; i < _depthCache.Count; i++)
			{
				float depthValue = (float)_depthCache[i];
				if (!_drawRange.Value.Includes(depthValue)) continue;
				double rowValue = _xCache[i];
				double colValue = _yCache[i];
				if (xMetaData.IsNull(rowValue)) continue;
				if (yMetaData.IsNull(colValue)) continue;

				// Each point is coloured by its own depth under the current colouring mode.
				pointStyle.color = GetColorAtDepth(depthValue);

				float x = ((float)rowValue).TransformValueByScaleType(maxTickX, GetAxisSettings(Axis.X).ScaleType);
				float y = ((float)colValue).TransformValueByScaleType(maxTickY, GetAxisSettings(Axis.Y).ScaleType);
				var pos = new Vector2(x, y);
				_plotCanvas.DrawSquare(pos, width, rotation, pointStyle.color, pointStyle);
			}

			//draw average point
			double rowAverage = _xCache.Sum() / _xCache.Count;
			double colAverage = _yCache.Sum() / _yCache.Count;
			_xAxis.AveregeText.text = "X avg " + TargetX.Selection.FirstOrDefault()?.Symbol + ": " +
			                          rowAverage.AutoFormatValue() + " " + unitTypeX.Symbol();
			_yAxis.AveregeText.text = "Y avg " + TargetY.Selection.FirstOrDefault()?.Symbol + ": " +
			                          colAverage.AutoFormatValue() + " " + unitTypeY.Symbol();

			// Emptied so the shared static lists are clean for the next widget that redraws.
			ClearCacheLists();
		}

		private void ClearCacheLists()
		{
			_depthCache.Clear();
			_xCache.Clear();
			_yCache.Clear();
		}
		
		private void SetAllWelltops()
		{
			SetWelltop(null);
		}

		/// <summary>
		/// Null selects the whole well's absolute depth range. Setting the watchable schedules a
		/// redraw.
		/// </summary>
		private void SetWelltop(IWelltop welltop)
		{
			_welltopDepthRange.Value = welltop != null ? welltop.DepthRange : Well.UtmDepthRangeAbs;
		}

		/// <summary>
		/// Runs when either axis log source or the log depth range changes. It recomputes whether
		/// the ratio guide applies and narrows the welltop dropdown to welltops within the log's
		/// range.
		/// </summary>
		private void OnSourceChanged()
		{
			_drawFormulaLine = TargetX.Source.ItemType != PlotItemType.PorPerm && TargetY.Source.ItemType != PlotItemType.PorPerm;
			if (_hasWelltopSources)
			{
				_welltopDropdown.SetFilterDepthRange(_logDepthRange);
			}
		}
		
		private void SetColoring(ColoringType coloring)
		{
			SetColoring(coloring, PlotSource.Empty);
		}
		
		/// <summary>
		/// Stores the mode and source, toggles the legend variants and refreshes it, then reapplies
		/// the theme so the depth labels are recoloured. Both SetTheme2 and the final call request
		/// a redraw.
		/// </summary>
		private void SetColoring(ColoringType coloring, PlotSource welltopSource)
		{
			_coloring = coloring == ColoringType.WelltopSource && welltopSource.Equals(PlotSource.Empty) ? ColoringType.Depth : coloring;
			_coloringWelltopSource = welltopSource;
			_noColoringBg.gameObject.SetActive(_coloring == ColoringType.None);
			_depthGradientTop.transform.parent.gameObject.SetActive(coloring == ColoringType.Depth);
			_welltopCanvas.gameObject.SetActive(coloring == ColoringType.WelltopSource);
			RefreshDepthLegend();
			SetTheme2(ApplicationSettings.Theme.UiStyle);
			DirtyRedraw();
		}

		/// <summary>
		/// Recolours the depth labels for the current mode. For WelltopSource it redraws the legend
		/// as a grey centre line with one coloured segment per welltop that overlaps the draw
		/// range. Each end is clamped to 0–1 before Inverse, so welltops extending past the range
		/// stay inside the legend.
		/// </summary>
		private void RefreshDepthLegend()
		{
			float GetCappedRatio(float depth)
			{
				return Mathf.Clamp01(FloatRange.RemapValueFixed(_drawRange, FloatRange.One, depth)).Inverse();
			}
			_topDepthLabel.color = GetColorAtDepth(_drawRange.Value.From).GetTintedContrastColor();
			_bottomDepthLabel.color = GetColorAtDepth(_drawRange.Value.To).GetTintedContrastColor();
			var borderStyle = new StrokeStyle(Color.grey, scale: 1, scaleMode: StrokeScaleMode.Relative);
			switch (_coloring)
			{
				case ColoringType.None:
				case ColoringType.Depth:
				{
					return;
				}

				case ColoringType.WelltopSource:
				{
					_welltopCanvas.Clear();
					_welltopCanvas.DrawLine(new Vector2(0.5f, 0), new Vector2(0.5f, 1), borderStyle);
					foreach (var welltop in Well.Metadata.GetWelltopsBySource(_coloringWelltopSource))
					{
						if (!_drawRange.Value.Overlaps(welltop.DepthRange))
							continue;
						float top = GetCappedRatio(welltop.DepthRange.From);
						float bottom = GetCappedRatio(welltop.DepthRange.To);
						borderStyle.color = welltop.Color;
						var t = new Vector2(0.5f, top);
						var b = new Vector2(0.5f, bottom);
						_welltopCanvas.DrawLine(t, b, borderStyle);
					}
					return;
				}

				default: throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Parses free text from a scale field. It removes whitespace, remembers a trailing '.' or
		/// ',', treats ',' as the decimal point and parses invariantly; a failed parse gives 0. For
		/// example "1 250,5" becomes "1250.5", which gives 1250.5, and a negative value is made
		/// positive.
		/// </summary>
		private void SetAxisScale(string scaleValue, Axis axis)
		{
			var stripWhitespace = Regex.Replace(scaleValue, @"\s+", "");
			bool endsInComma = stripWhitespace.EndsWith(".") || stripWhitespace.EndsWith(",");
			switch (axis)
			{
				case Axis.X:
					_endsInCommaX = endsInComma;
					break;
				case Axis.Y:
					_endsInCommaY = endsInComma;
					break;
				default: throw new ArgumentOutOfRangeException(nameof(axis), axis, null);
			}
			bool parse = float.TryParse(stripWhitespace.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
			var newValue = parse ? Mathf.Abs(value) : 0;
			SetAxisScale(newValue, axis);
		}

		/// <summary>
		/// Stores the positive value as that axis's custom maximum. Only for user edits does it
		/// switch the mode to Custom, sync the dropdown and redraw. The flag reset is queued under
		/// the bare instance id, separate from the redraw id.
		/// </summary>
		private void SetAxisScale(float scaleValue, Axis axis)
		{
			float value = Mathf.Abs(scaleValue);
			GetAxisSettings(axis).CustomScale = value;
			if (!_ignoreCustomAxisScaling)
			{
				ScaleType.Value = AxisScaleType.Custom;
				_axisScaleDropdown.value = (int) AxisScaleType.Custom;
				DirtyRedraw();
			}
			InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(),
				() => _ignoreCustomAxisScaling = false);
		}

		/// <summary>
		/// Also syncs the dropdown; when the call came from that dropdown's listener, the value is
		/// already equal, so the listener is not raised again.
		/// </summary>
		private void SetAxisScaleType(Axis axis, GraphScaleType scaleType)
		{
			GetAxisSettings(axis).ScaleType = scaleType;
			GetAxisComponents(axis).ScaleTypeDropdown.value = (int) scaleType;
			DirtyRedraw();
		}
		
		private AxisComponents GetAxisComponents(Axis axis)
		{
			switch (axis)
			{
				case Axis.X: return _xAxis;
				case Axis.Y: return _yAxis;
				default: throw new ArgumentOutOfRangeException(nameof(axis), axis, null);
			}
		}
		
		private AxisSettings GetAxisSettings(Axis axis)
		{
			switch (axis)
			{
				case Axis.X: return _xAxisSettings;
				case Axis.Y: return _yAxisSettings;
				default: throw new ArgumentOutOfRangeException(nameof(axis), axis, null);
			}
		}

		/// <summary>
		/// Captures the widget state for saving. Minerals are stored by name, with "_group"
		/// appended for groups, and other items by symbol; a missing item becomes an empty string.
		/// SetSettings reverses this.
		/// </summary>
		public ScatterPlotModel GetSettings()
		{
			string GetFixedPlotItemReference(IPlotItem item)
			{
				if (item == null) return string.Empty;
				if (item.ItemType == PlotItemType.Mineral)
				{
					string name = item.Name;
					if (item is Mineral mineral && mineral.IsGroup) name += "_group";
					return name;
				}
				return item.Symbol;
			}
			return new ScatterPlotModel
			{
				WellboreId = Well.Wellbore.ContentId,
				WidgetPosition = transform.position,
				plotSourceX = _xAxis.PlotInput.LogSource,
				SelectedX = GetFixedPlotItemReference(_xAxis.PlotInput.Selected),
				SelectedXParameters = _xAxis.PlotInput.SelectionParameters,
				ScaleTypeX = _xAxisSettings.ScaleType,
				CustomScaleX = _xAxisSettings.CustomScale,
				plotSourceY = _yAxis.PlotInput.LogSource,
				SelectedY = GetFixedPlotItemReference(_yAxis.PlotInput.Selected),
				SelectedYParameters = _yAxis.PlotInput.SelectionParameters,
				ScaleTypeY = _yAxisSettings.ScaleType,
				CustomScaleY = _yAxisSettings.CustomScale,
				WelltopSource = _welltopDropdown.SelectedSource,
				Welltop = _welltopDropdown.SelectedWelltop?.Name,
				ColoringWelltopSource = _coloringWelltopSource,
				ColoringType = _coloring,
				ScaleType = ScaleType.Value
			};
		}

		/// <summary>
		/// Restores a saved state onto a widget whose Well is already set. It resolves the saved
		/// sources to the closest logs, reparses the selected items, restores welltop and
		/// colouring, then the range mode, custom maxima and per-axis scale types. It redraws next
		/// frame and again after one second.
		/// </summary>
		public ScatterPlotWidget SetSettings(ScatterPlotModel model)
		{
			IPlotItem GetSelected(PlotItemType type, string selected)
			{
				if (selected.IsNullOrWhitespace()) return null;
				if (type.HasPlotInputWidget())
				{
					switch (type)
					{
						case PlotItemType.TraceElement:
							PeriodicTable.TryParse(selected, out TraceElement traceElement);
							return traceElement;
						case PlotItemType.MajorElement:
							CuttingsXrfLog.TryParseMolecule(selected, out MajorElement majorElement);
							return majorElement;
						case PlotItemType.RatioElement:
							ElementRatios.TryParseRatioElement(selected, out ElementRatio elementRatio);
							return elementRatio;
						case PlotItemType.Mineral:
							// A group reference drops only its last "_" segment, so
							// "Foo_Bar_group" parses as "Foo_Bar".
							bool group = selected.EndsWith("_group");
							if (group)
							{
								var split = selected.Split('_');
								selected = string.Join("_", split.Take(split.Length - 1));
							}
							Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy.Mineralogy.TryParseByName(selected, group, out Mineral mineral);
							return mineral;
						case PlotItemType.Lithotype:
							Lithotypes.TryParse(selected, out Lithotype lithotype);
							return lithotype;
						case PlotItemType.PorPerm:
							PorPermLibrary.TryParse(selected, out PorPermElement porPermElement);
							return porPermElement;
						case PlotItemType.Composite:
							CompositeLibrary.TryParse(selected, null, out CompositeItem composite);
							return composite;
						default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
					} 
				}
				// Item types without an input widget have a single fixed plot item.
				return type.GetSinglePlotItem();
			}
			
			//parse data from file
			model.plotSourceX = Well.GetClosestLogSource(model.plotSourceX);
			model.plotSourceY = Well.GetClosestLogSource(model.plotSourceY);
			
			//apply settings
			_xAxis.PlotInput.SetLogSource(model.plotSourceX, false);
			_xAxis.PlotInput.SetSelected(GetSelected(model.plotSourceX.ItemType, model.SelectedX), model.SelectedXParameters);
			_yAxis.PlotInput.SetLogSource(model.plotSourceY, false);
			_yAxis.PlotInput.SetSelected(GetSelected(model.plotSourceY.ItemType, model.SelectedY), model.SelectedYParameters);
			if (model.ApplyPosition) RectTr.position = model.WidgetPosition;
			
			if (!model.WelltopSource.IsEmpty)
			{
				_welltopDropdown.TrySetWelltop(model.WelltopSource, model.Welltop);
			}
			// Applies whatever the dropdown ends up selecting, including no selection when
			// TrySetWelltop did not match, which means the whole well range.
			SetWelltop(_welltopDropdown.SelectedWelltop);
			SetColoring(model.ColoringType, model.ColoringWelltopSource);
			
			_axisScaleDropdown.value = (int)model.ScaleType;
			ScaleType.Value = model.ScaleType;
			// SetAxisScale also forces Custom mode, so it is only called when the saved mode
			// already was Custom.
			if (model.ScaleType == AxisScaleType.Custom)
			{
				SetAxisScale(model.CustomScaleX, Axis.X);
				SetAxisScale(model.CustomScaleY, Axis.Y);
			}
			
			SetAxisScaleType(Axis.X, model.ScaleTypeX);
			SetAxisScaleType(Axis.Y, model.ScaleTypeY);
			DirtyRedraw();
			InputHandler.Instance.CallTimer(1f, DirtyRedraw);
			return this;
		}

		/// <summary>
		/// Removes the dropdown's depth filter and empties both axis selections.
		/// </summary>
		public void Clear()
		{
			_welltopDropdown.SetFilterDepthRange(null);
			_xAxis.PlotInput.ClearSelection();
			_yAxis.PlotInput.ClearSelection();
		}
		
		/// <summary>
		/// Per-axis settings. CustomScale is only written as an absolute value by SetAxisScale.
		/// </summary>
		[Serializable]
		internal class AxisSettings
		{
			public float CustomScale { get; set; }
			public GraphScaleType ScaleType { get; set; }
			public readonly Axis Axis;

			public AxisSettings(Axis axis)
			{
				Axis = axis;
			}
		}

		/// <summary>
		/// Scene references for one axis, assigned in the inspector; Axis tells SetAxisScaleType
		/// which axis a dropdown belongs to.
		/// </summary>
		[Serializable]
		internal class AxisComponents
		{
			public Axis Axis;
			public ScatterPlotInputTarget PlotInput;
			public RectTransform ScaleContent;
			public TMP_InputField ScaleInputField;
			public TMP_Text ScaleUnitText;
			public FadeableElement ScaleInputEditFader;
			public TMP_Dropdown ScaleTypeDropdown;
			public TMP_Text AveregeText;
		}
	}
}
