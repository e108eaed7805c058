/*
 * Draws a map icon that switches between a zoomed-in and a zoomed-out set of sprite renderers,
 * depending on whether the map camera's zoom reaches a threshold, and tints itself for
 * highlighting. Icons with the same group name (compared case-insensitively) share one group
 * object held in a static dictionary. Enabling an icon adds it to its group and copies the group's
 * current highlight; disabling it removes it again. SetGroupHighlighted is the outside entry point
 * that highlights or clears every enabled icon in a group at once.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
	public class MapObjectIcon : MonoBehaviour
	{
		[SerializeField] private string _groupName = string.Empty;
		[SerializeField] private float _zoomThreshold = 12;
		[SerializeField] private Color _normalBackgroundColor = Color.white;
		[SerializeField] private Color _highlightedBackgroundColor = Color.magenta;
		[SerializeField] private Color _normalForegroundColor = Color.white;
		[SerializeField] private Color _highlightedForegroundColor = Color.black;
		[SerializeField] private SpriteRenderer _zoomedInEdge;
		[SerializeField] private SpriteRenderer _zoomedInOutline;
		[SerializeField] private SpriteRenderer _zoomedInFill;
		[SerializeField] private SpriteRenderer _icon;
		[SerializeField] private SpriteRenderer _zoomedOutEdge;
		[SerializeField] private SpriteRenderer _zoomedOutOutline;
		[SerializeField] private SpriteRenderer _zoomedOutFill;
		[SerializeField] private SpriteRenderer _shadow;
		/// <summary>
		/// Not serialized; only its RGB is used, because SetShadowProperties replaces the alpha.
		/// </summary>
		private Color _shadowColor = new Color32(35, 35,35, 255);

		/// <summary>
		/// Entries are created on first use and never removed here, so a group outlives its icons
		/// and keeps its highlight flag.
		/// </summary>
		private static readonly Dictionary<string, MapObjectIconGroup> _groups = new Dictionary<string, MapObjectIconGroup>(System.StringComparer.InvariantCultureIgnoreCase);

		private string GroupName => _groupName;
		private float ZoomThreshold => _zoomThreshold;
		private Color NormalBackgroundColor => _normalBackgroundColor;
		private Color HighlightedBackgroundColor => _highlightedBackgroundColor;
		private Color NormalForegroundColor => _normalForegroundColor;
		private Color HighlightedForegroundColor => _highlightedForegroundColor;
		private SpriteRenderer ZoomedInEdge => _zoomedInEdge;
		private SpriteRenderer ZoomedInOutline => _zoomedInOutline;
		private SpriteRenderer ZoomedInFill => _zoomedInFill;
		private SpriteRenderer Icon => _icon;
		private SpriteRenderer ZoomedOutEdge => _zoomedOutEdge;
		private SpriteRenderer ZoomedOutOutline => _zoomedOutOutline;
		private SpriteRenderer ZoomedOutFill => _zoomedOutFill;
		private SpriteRenderer Shadow => _shadow;
		private Color ShadowColor => _shadowColor;

		private MapObjectIconGroup _group;
		/// <summary>
		/// Seeded in OnEnable and updated in every LateUpdate with the zoom state seen at that
		/// time.
		/// </summary>
		private bool _wasZoomedIn;
		/// <summary>
		/// The comparison is inclusive: with the default threshold of 12, a zoom of exactly 12
		/// counts as zoomed in.
		/// </summary>
		private bool IsZoomedIn => CameraManager.Instance.MapCamera.CameraZoom >= ZoomThreshold;

		public void Awake()
		{
			// Resolved in Awake, which Unity runs before OnEnable, so the group exists when
			// OnEnable adds this icon to it.
			_group = GetGroup(GroupName);
		}

		public void OnEnable()
		{
			_group.Add(this);
			SetShadowProperties();
			SetHighlighted(_group.IsHighlighted);
			_wasZoomedIn = IsZoomedIn;
		}

		public void OnDisable()
		{
			_group.Remove(this);
		}

		public void LateUpdate()
		{
			bool zoomChanged = IsZoomedIn != _wasZoomedIn;
			_wasZoomedIn = IsZoomedIn;
			if (zoomChanged)
				return;

			// The glyph shows only in the zoomed-in state; the zoomed-out state shows just the
			// fill.
			ZoomedInFill.enabled = IsZoomedIn;
			ZoomedOutFill.enabled = !IsZoomedIn;
			Icon.enabled = IsZoomedIn;

			SetShadowProperties();
			SetHighlighted(_group.IsHighlighted);
		}

		public static void SetGroupHighlighted(string groupName, bool isHighlighted)
		{
			// An unknown name is ignored; no group is created for it.
			GetGroupOrNull(groupName)?.SetHighlighted(isHighlighted);
		}

		private void SetShadowProperties()
		{
			// When zoomed in, the shadow is larger and darker: alpha 0.28 at scale 0.6, against
			// 0.08 at scale 0.3 when zoomed out.
			float alpha = IsZoomedIn ? 0.28f : 0.08f;
			float scale = IsZoomedIn ? 0.6f : 0.3f;
			Shadow.color = ShadowColor.Alpha(alpha);
			Shadow.transform.localScale = Vector3.one * scale;
		}

		private void SetHighlighted(bool isHighlighted)
		{
			Color bgColor = isHighlighted ? HighlightedBackgroundColor : NormalBackgroundColor;
			Color fgColor = isHighlighted ? HighlightedForegroundColor : NormalForegroundColor;
			// Fill and icon move to the sorting layer of whichever border is shown (the edge when
			// highlighted, the outline otherwise), so they draw on that border's layer.
			int sortingLayer = isHighlighted ? ZoomedInEdge.sortingLayerID : ZoomedInOutline.sortingLayerID;

			// Exactly one of the four border renderers ends up enabled, chosen by the highlight
			// and zoom states.
			ZoomedInEdge.enabled = isHighlighted && IsZoomedIn;
			ZoomedOutEdge.enabled = isHighlighted && !IsZoomedIn;
			ZoomedInOutline.enabled = !isHighlighted && IsZoomedIn;
			ZoomedOutOutline.enabled = !isHighlighted && !IsZoomedIn;

			ZoomedInFill.color = bgColor;
			ZoomedOutFill.color = bgColor;
			Icon.color = fgColor;

			ZoomedInFill.sortingLayerID = sortingLayer;
			ZoomedOutFill.sortingLayerID = sortingLayer;
			Icon.sortingLayerID = sortingLayer;
		}

		private static MapObjectIconGroup GetGroup(string name)
		{
			if (!_groups.TryGetValue(name, out MapObjectIconGroup group))
			{
				group = new MapObjectIconGroup();
				_groups[name] = group;
			}
			return group;
		}

		[CanBeNull]
		private static MapObjectIconGroup GetGroupOrNull(string name)
		{
			_groups.TryGetValue(name, out MapObjectIconGroup group);
			return group;
		}

		private class MapObjectIconGroup
		{
			private readonly List<MapObjectIcon> _items = new List<MapObjectIcon>();
			public bool IsHighlighted { get; private set; }

			public void Add(MapObjectIcon item) => _items.Add(item);
			public void Remove(MapObjectIcon item) => _items.SwapRemove(item);
			public void SetHighlighted(bool isHighlighted)
			{
				// Repeated calls with the same value do nothing. The flag is stored after the
				// members are updated, and icons enabled later pick it up in OnEnable.
				if (IsHighlighted == isHighlighted)
					return;

				foreach (MapObjectIcon item in _items)
					item.SetHighlighted(isHighlighted);
				IsHighlighted = isHighlighted;
			}
		}
	}
}
