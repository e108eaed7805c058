/*
 * Shows a map object's name label, kept in step with the object through change handlers for
 * selection, name, stratigraphy, highlight and fade, and shows tag icons from TagsManager.
 * SetLabel is the entry point: it runs Init, rebinds the handlers to the new object, caches the
 * layer and its label settings, passes IsVisibleByMapObject to the base label as its visibility
 * test, and registers the label's position in the map's tile grid. The colour follows the
 * highlight and fade flags kept here.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
	public class MapObjectLabel : ObjectLabel
	{
		[SerializeField] private RectTransform _tagsContainer;

		private MapObject _mapObject;
		private SubLayer _layer;
		private ViewType _viewMode;
		private ILabelSettings _settings;
		/// <summary>
		/// These flags mirror the map object's highlight and fade states, so each handler can
		/// choose the colour with the other flag in view.
		/// </summary>
		bool highlighted = false;
		bool faded = false;

		protected override bool AutoHandleUpdates { get; } = true;

		#region Init / Destroy

		/// <summary>
		/// Detaches every handler from the previous object before attaching to the new one, so
		/// relabelling leaves nothing bound to the old object; passing null only detaches.
		/// </summary>
		private void Subscribe(MapObject mapObject)
		{
			if (_mapObject != null)
			{
				_mapObject.IsSelected.OnChanged -= SetHighlight;
				_mapObject.Name.OnChanged -= SetText;
				_mapObject.showStratigraphy.OnChanged -= SetDataBarVisualizer;
				_mapObject.IsHighlighted.OnChanged -= SetHighlightedVisualizerActive;
				_mapObject.IsFaded.OnChanged -= SetFadedVisualizerActive;

			}
			if (mapObject != null)
			{
				mapObject.IsSelected.OnChanged += SetHighlight;
				mapObject.Name.OnChanged += SetText;
				mapObject.showStratigraphy.OnChanged += SetDataBarVisualizer;
				mapObject.IsHighlighted.OnChanged += SetHighlightedVisualizerActive;
				mapObject.IsFaded.OnChanged += SetFadedVisualizerActive;

				// Applies the current values now, so the label matches the object before any
				// change event arrives.
				SetDataBarVisualizer(mapObject.showStratigraphy.Value);
				SetHighlightedVisualizerActive(mapObject.IsHighlighted.Value);
				SetFadedVisualizerActive(mapObject.IsFaded.Value);
			}

			_mapObject = mapObject;
		}

		public MapObjectLabel Init()
		{
			InitLabel();

			// Removing first keeps RefreshTags subscribed only once, since SetLabel runs Init on
			// every call.
			TagsManager.Instance.OnTagsUpdate -= RefreshTags;
			TagsManager.Instance.OnTagsUpdate += RefreshTags;

			OnDestroying += () =>
			{
				Subscribe(null);

				// The manager instance is checked because it may already be gone while this label
				// is destroyed.
				if (TagsManager.Instance != null)
					TagsManager.Instance.OnTagsUpdate -= RefreshTags;
			};

			return this;
		}

		public MapObjectLabel SetLabel(MapObject mapObject, Vector3 position, ViewType viewMode)
		{
			Init();
			Subscribe(mapObject);

			_layer = mapObject.Layer;
			_viewMode = viewMode;
			_settings = mapObject.Layer.Settings.LabelSettings;
			SetLabel(mapObject.Name, position, IsVisibleByMapObject, _layer.Settings.LabelSettings, mapObject.ContentId);
			RefreshTags();
			// Selection drives the base label's IsHighlighted, which is separate from the colour
			// flags set by the map object's IsHighlighted watchable.
			SetHighlight(mapObject.IsSelected);
			gameObject.SetActive(true);
			RefreshVisibility();
			MapManager.Instance.TileGrid.AddPoint(position, this);

			return this;
		}
		#endregion

		public bool IsVisibleByMapObject()
        {
            if (_mapObject == null) return false;

            var viewType = CameraManager.Instance.CurrentViewType;

            bool isVisibleByViewType = viewType == ViewType.Map || viewType == ViewType.Document;

            // The label is visible only in Map or Document view, and only when the object can
            // produce a visualizer and its layer and label settings allow it.
            return isVisibleByViewType && _mapObject.CanGetVisualizer && IsVisibleByLayer();
        }

        private bool IsVisibleByLayer()
        {
            if (!_layer.IsEnabled || !_settings.IsEnabled)
                return false;

            // For example, with a zoom range of 5 to 15, a zoom of 16 hides the label.
            float currentZoom = CameraManager.Instance.ActiveCamera.CameraZoom;
            return _settings.ZoomRange.Includes(currentZoom);
        }

        public void RefreshPosition()
		{
			base.RefreshPosition();
		}
		private void SetHighlight(bool isHighlighted)
		{
			IsHighlighted = isHighlighted;
		}

		private void SetHighlightedVisualizerActive(bool value)
        {
			highlighted = value;

			if (value)
				SetColor(isHighlightedColor);

			else if (!faded)
				SetColor(isDefaultColor)	;
        }

		private void SetFadedVisualizerActive(bool value)
        {
			faded = value;

			if (value)
				SetColor(isFadedColor);

			else if (!highlighted)
				SetColor(isDefaultColor);
		}

		private void SetDataBarVisualizer(BelnezaPanel.stratigraphyWellbore str)
		{
			_barVisualizer.gameObject.SetActive(str != null);
			_barVisualizer.CreateWellboreBar(str);
		}

		protected override void SetTheme(ITheme style)
		{
			base.SetTheme(style);
			_barVisualizer.SetTheme(style);
			RefreshColors();
		}

		/// <summary>
		/// Highlight takes precedence over fade: with both flags set, the highlighted colour is
		/// used.
		/// </summary>
		private void RefreshColors()
		{
			if (!faded && !highlighted)
				SetColor(isDefaultColor);
			else if (highlighted)
				SetColor(isHighlightedColor);
			else if (faded)

				SetColor(isFadedColor);
		}

		/// <summary>
		/// Unity defers Destroy to the end of the frame, so the old tag objects are still children
		/// while the new ones are added.
		/// </summary>
		private void RefreshTags()
		{
			// Remove current tags
			foreach (Transform child in _tagsContainer)
				Destroy(child.gameObject);

			// No map object, nothing to add
			if (_mapObject == null)
				return;

			// Get new ones
			List<MapObjectTag> tags = TagsManager.Instance.GetTags(_mapObject);
			bool hasAnyTags = tags.Count > 0;
			// The container is hidden when the object has no tags.
			_tagsContainer.gameObject.SetActive(hasAnyTags);

			// Leave if we don't need to add any
			if (!hasAnyTags)
				return;

			foreach (MapObjectTag tag in tags)
			{
				// Each tag becomes a sprite object in the tag's colour, using the icon selected by
				// IconId, placed at local (0, -2, 0) with a SpriteScaler attached.
				RectTransform tagHolder = UiSetupProvider.NewSpriteRendererObject(tag.Name, _tagsContainer, tag.Color, TagsManager.Instance.Icons[tag.IconId]).gameObject.AddComponent<RectTransform>();
				tagHolder.localPosition = new Vector3(0, -2, 0);
				tagHolder.localEulerAngles = Vector3.zero;
				tagHolder.gameObject.AddComponent<SpriteScaler>();
			}
		}
	}
}
