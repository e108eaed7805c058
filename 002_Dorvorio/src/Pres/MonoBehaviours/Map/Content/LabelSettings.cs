/*
 * Holds label display options (enabled flag, zoom range, size, corner alignment, offset) in
 * watchable fields and forwards every field change to OnChanged. Size and alignment resolve
 * through shared static tables to a font size and a pivot. IsEnabled changes also raise a static
 * event, so listeners can follow any instance without subscribing to each one. ChangeTo copies
 * another settings object and adds one extra notification, while ApplyDataTypeStandards copies
 * only placement defaults for a data type.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
	public class LabelSettings : ILabelSettings
	{
		/// <summary>
		/// Static and shared; the constructor wires it to IsEnabled on every instance.
		/// </summary>
		public static Action OnAnyLabelSettingsActiveChanged;
		private static Dictionary<Size, float> _fontSizes;
		private static Dictionary<CornerAlignment, Vector2> _pivots;
		public Action OnChanged { get; set; }

		/// <summary>
		/// The properties below read through each watchable's implicit conversion to its value and
		/// write through Value, which reaches the handlers attached in the constructor.
		/// </summary>
		private readonly BoolWatchable _wIsEnabled = new BoolWatchable();
		private readonly SWatchable<FloatRange> _wZoomRange = new SWatchable<FloatRange>();
		private readonly SWatchable<Size> _wSize = new SWatchable<Size>();
		private readonly SWatchable<CornerAlignment> _wPivotAlignment = new SWatchable<CornerAlignment>();
		private readonly SWatchable<Vector2> _wOffset = new SWatchable<Vector2>();

		public bool IsEnabled
		{
			get => _wIsEnabled;
			set => _wIsEnabled.Value = value;
		}

		public FloatRange ZoomRange
		{
			get => _wZoomRange;
			set => _wZoomRange.Value = value;
		}

		public Size Size
		{
			get => _wSize;
			set => _wSize.Value = value;
		}

		public CornerAlignment PivotAlignment
		{
			get => _wPivotAlignment;
			set => _wPivotAlignment.Value = value;
		}

		public Vector2 Offset
		{
			get => _wOffset;
			set => _wOffset.Value = value;
		}

		/// <summary>
		/// For example, Size.Large gives 12f; a Size with no table entry throws
		/// KeyNotFoundException.
		/// </summary>
		public float FontSize => FontSizes[Size];
		public Vector2 Pivot => Pivots[PivotAlignment];

		public static Dictionary<Size, float> FontSizes => _fontSizes ??= new Dictionary<Size, float>
		{
			{ Size.Small, 8f },
			{ Size.Medium, 10f },
			{ Size.Large, 12f }
		};

		/// <summary>
		/// Each alignment maps to the pivot on the opposite side, e.g. Top gives (0.5, 0) and
		/// TopLeft gives (1, 0); None centres at (0.5, 0.5).
		/// </summary>
		public static Dictionary<CornerAlignment, Vector2> Pivots => _pivots ??= new Dictionary<CornerAlignment, Vector2>
		{
			{ CornerAlignment.None, Vector2.one * 0.5f },
			{ CornerAlignment.Top, new Vector2(0.5f, 0f) },
			{ CornerAlignment.Left, new Vector2(1f, 0.5f) },
			{ CornerAlignment.Right, new Vector2(0f, 0.5f) },
			{ CornerAlignment.Bottom, new Vector2(0.5f, 1f) },
			{ CornerAlignment.TopLeft, Vector2.right },
			{ CornerAlignment.TopRight, Vector2.zero },
			{ CornerAlignment.BottomLeft, Vector2.one },
			{ CornerAlignment.BottomRight, Vector2.up },
		};

		public LabelSettings() : this(Size.Medium, DefaultMapLayerSettings.FullZoomRange) { }
		public LabelSettings(Size size, FloatRange zoomRange) : this(true, zoomRange, size, CornerAlignment.None, Vector2.zero) { }
		public LabelSettings(Size size, CornerAlignment pivotAlignment, Vector2 offset) : this(true, DefaultMapLayerSettings.FullZoomRange, size, pivotAlignment, offset) { }

		/// <summary>
		/// All values are assigned before any handler is attached, so construction raises neither
		/// OnChanged nor the static event.
		/// </summary>
		public LabelSettings(bool enabled, FloatRange zoomRange, Size size, CornerAlignment pivotAlignment = CornerAlignment.None, Vector2 offset = default)
		{
			IsEnabled = enabled;
			ZoomRange = zoomRange;
			Size = size;
			PivotAlignment = pivotAlignment;
			Offset = offset;

			foreach (IWatchable wAny in new IWatchable[] { _wIsEnabled, _wZoomRange, _wSize, _wPivotAlignment, _wOffset })
				wAny.OnValueChanged += () => OnChanged?.Invoke();
			_wIsEnabled.OnValueChanged += () => OnAnyLabelSettingsActiveChanged?.Invoke();
		}

		/// <summary>
		/// Copies the values of the given ILabelSettings and, if any property changed, raises OnChanged once more afterwards.
		/// </summary>
		/// <param name="settings">The settings to copy from.</param>
		public void ChangeTo(ILabelSettings settings)
		{
			bool newChanges = false;
			// Detect only records that some property changed; the per-property OnChanged calls
			// still fire during the assignments below.
			OnChanged += Detect;

			IsEnabled = settings.IsEnabled;
			ZoomRange = settings.ZoomRange;
			Size = settings.Size;
			PivotAlignment = settings.PivotAlignment;
			Offset = settings.Offset;

			// The extra notification is skipped when nothing changed or when the scene has not
			// finished initializing.
			if (newChanges && SceneInitBase.InitializationFinished)
				OnChanged?.Invoke();
			OnChanged -= Detect;
			return;

			void Detect() => newChanges = true;
		}

		/// <summary>
		/// Applies the default label pivot alignment and offset for the given data type.
		/// </summary>
		/// <param name="dataType">The data type.</param>
		public void ApplyDataTypeStandards(DataType dataType)
		{
			// Size, zoom range and enabled state are left as they are, and each of the two
			// assignments raises its own OnChanged.
			ILabelSettings source = Singleton<LayerManager>.Instance.DefaultLayerSettings.GetSettings(dataType).LabelSettings;

			PivotAlignment = source.PivotAlignment;
			Offset = source.Offset;
		}
	}
}
