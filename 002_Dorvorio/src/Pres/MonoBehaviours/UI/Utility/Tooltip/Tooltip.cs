/*
 * Drives one shared on-screen tooltip through static state, so any code can push or remove a
 * tooltip without holding a reference to it. Callers push a TooltipState through SetTooltip and
 * get back a TooltipUser. The most recently pushed user that has not been killed is the one shown.
 * Each push or removal calls RefreshCurrentTooltip, which rebuilds the content, the arrow and the
 * padding. LateUpdate then updates the content every frame, positions the tooltip by its target
 * type and keeps it inside the main canvas. Init must run before any static member is used,
 * because the static accessors read through _instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
	public class Tooltip : MonoBehaviour
	{
		[SerializeField] private TMP_Text _text;
		[SerializeField] private Image _arrow;
		[SerializeField] private Image _leftDetail;
		[SerializeField] private FadeableElement _fader;

		/// <summary>
		/// Static so that the static methods can place and resize the tooltip. It is assigned in
		/// Init.
		/// </summary>
		private static RectTransform _rectTr;
		private static Tooltip _instance;
		private RectTransform _bounds;
		private const float MaxWidth = 400;
		/// <summary>
		/// The active user is always the last entry of _tooltipsUsers, and _state is its State, or
		/// null when none is active.
		/// </summary>
		private static TooltipUser _activeTooltip;
		private static TooltipState _state;
		private Camera _camera;
		internal Pool<LabeledSymbol> _rowPool;
		[Space]
		[SerializeField] private LabeledSymbol _rowPrefab;
		internal readonly List<LabeledSymbol> _activeRows = new();
		/// <summary>
		/// Captured at the end of RefreshCurrentTooltip and reapplied at the end of every
		/// LateUpdate after positioning.
		/// </summary>
		private static Vector2 _pivot;
		private static bool _showArrow;

		/// <summary>
		/// Changing this value triggers SetTooltipActive through the subscription made in Init,
		/// which fades and scales the tooltip.
		/// </summary>
		private static readonly BoolWatchable HasActiveTooltip = new();
		private static readonly List<TooltipUser> _tooltipsUsers = new();
		private static readonly PlaceOnSideSettings _placementSettings = new();

		private static TMP_Text Text => _instance._text;
		private static Image Arrow => _instance._arrow;
		private static Image Detail => _instance._leftDetail;
		private static FadeableElement Fader => _instance._fader;
		/// <summary>
		/// Allows one row per 14 pixels of screen height. For example, 1080 / 14 = 77.1, which
		/// floors to 77.
		/// </summary>
		public static int MaxRows => Mathf.FloorToInt(Screen.height / 14f);
		/// <summary>
		/// LateUpdate subtracts this value, which moves the tooltip 12 pixels right of the pointer
		/// and 12 pixels above it in screen space.
		/// </summary>
		private static Vector3 _mouseOffsetPosition => new Vector2(-12, -12);

		public void Init()
		{
			// _instance and _rectTr must be set before RefreshCurrentTooltip below, because its
			// static accessors read them.
			_instance = this;
			_rectTr = GetComponent<RectTransform>();
			_bounds = AppManagers.UiManager.Instance.Canvases.MainCanvas.RectTr;

			_arrow.sprite = ApplicationSettings.Theme.UiStyle.UiElements.TooltipArrow;
			_arrow.rectTransform.sizeDelta = TooltipExtensions.ArrowSize;
			_placementSettings.Spacing = TooltipExtensions.StandardSpacing;

			// The pool has to exist before RefreshCurrentTooltip, which may call SetRows and draw
			// rows from it. A new row is created under the tooltip and given the pool and the
			// active-row list.
			_rowPool = new Pool<LabeledSymbol>(
				create: () => Instantiate(_rowPrefab, _rectTr).BaseInit(LabeledSymbol.FitWidthSetting.FitParent, _rowPool, _activeRows),
				onGet: _ => {},
				onReturn: i =>
				{
					// Returned rows are disabled and moved back under the tooltip, so they stay
					// out of the layout until they are reused.
					i.gameObject.SetActive(false);
					i.RectTr.SetParent(_rectTr);
					i.name = "pooled";
				});

			// Shows any tooltip that was pushed before Init ran.
			RefreshCurrentTooltip();
			
			HasActiveTooltip.OnChanged += SetTooltipActive;
			// Forces the hidden state at start: the fader is hidden and a scale-to-zero tween
			// runs.
			SetTooltipActive(false);
			
			_camera = CameraManager.Instance.Camera;
			// Re-fetches the camera when the view type changes, so world-position targets are
			// projected through the current camera.
			CameraManager.Instance.CurrentViewType.OnChanged += _ => _camera = CameraManager.Instance.Camera;
		}

		public void SetTheme(IUiStyle style)
		{
			_text.StyleText(TextType.Regular);
			_leftDetail.color = style.UiActivePrimary;
			Image frameImage = GetComponent<Image>();
			frameImage.sprite = style.UiElements.InputElementFill;
			frameImage.color = style.WidgetBackgroundColor;
			frameImage.type = Image.Type.Sliced;
			_arrow.color = frameImage.color;

			// Rows already on screen are restyled at once, without waiting for the next refresh.
			foreach (LabeledSymbol row in _activeRows)
			{
				row.SetTheme(style);
			}
		}

		public void LateUpdate()
		{
			if (!HasActiveTooltip) return;

			// Content is refreshed every frame, so text and row changes in the state appear while
			// the tooltip is shown. In rows mode the rows are returned to the pool and rebuilt
			// each frame. An empty or missing row source returns early, which skips positioning
			// for that frame.
			switch (_state.DrawingType)
			{
				case TooltipDrawingType.Text:
					_text.text = _state.Text;
					break;
				case TooltipDrawingType.Rows:
					if (!_state.TooltipRows.HasContent()) return;
					SetRows(_state.TooltipRows);
					break;
				case TooltipDrawingType.GetRows:
					if (_state.GetTooltipRows == null) return;
					ILabelPair[] rows = _state.GetTooltipRows();
					if (!rows.HasContent()) return;
					SetRows(rows);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			TooltipTargetType targetType = _state.TargetType;
			// A RectTransform target that is null or destroyed falls back to following the
			// pointer.
			if (targetType == TooltipTargetType.RectTransform && !_state.ArrowTarget)
			{
				targetType = TooltipTargetType.Pointer;
			}

			// This offset is used only for the screen-position and world-position targets.
			// PlaceOnSide applies its own spacing.
			Vector2 alignmentOffset = _state.Alignment.GetOffset(_placementSettings.Spacing);

			switch (targetType)
			{
				case TooltipTargetType.Pointer:
					_rectTr.position = UnityEngine.Input.mousePosition - _mouseOffsetPosition;
					break;
				case TooltipTargetType.RectTransform:
					_rectTr.PlaceOnSide(_state.ArrowTarget, _state.Alignment, _placementSettings);
					break;
				case TooltipTargetType.ScreenPosition:
					_rectTr.position = _state.GetScreenPosition() + alignmentOffset;
					break;
				case TooltipTargetType.WorldPosition:
					// WorldToScreenPoint returns a Vector3, so the 2D offset is extended with z =
					// 0 before the addition.
					_rectTr.position = _camera.WorldToScreenPoint(_state.GetWorldPosition()) + alignmentOffset.ToVector3xy0();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// When KeepInBounds returns true, the arrow is hidden at the end of this method.
			bool isOutOfBounds = _rectTr.KeepInBounds(_bounds);
			// If the tooltip is taller than the canvas, it is pinned by height difference. For
			// example, a canvas height of 1000 and a tooltip height of 1200 give an anchored y of
			// -200.
			if (_rectTr.Height() > _bounds.Height())
			{
				float yOffset = _bounds.Height() - _rectTr.Height();
				_rectTr.anchoredPosition = new(_rectTr.anchoredPosition.x, yOffset);
			}
			_rectTr.SetPivot(_pivot);
			
			Arrow.gameObject.SetActive(_showArrow && !isOutOfBounds);
		}
		
		/// <summary>
		/// Runs on every push and removal, and once from Init. It rebuilds the content and the
		/// static arrow and pivot settings for the newest user.
		/// </summary>
		internal static void RefreshCurrentTooltip()
		{
			_activeTooltip = _tooltipsUsers.LastOrDefault();
			_state = _activeTooltip?.State;

			_placementSettings.Spacing = TooltipExtensions.StandardSpacing;
			
			// When no user is left, this sets the watchable to false, which hides and shrinks the
			// tooltip. The method then stops.
			HasActiveTooltip.Value = _activeTooltip is not null && _state != null;
			if (!HasActiveTooltip) return;
			
			ClearRows();
			
			Text.gameObject.SetActive(_state.DrawingType == TooltipDrawingType.Text);
			// Text mode sizes the width to the preferred text width. Rows mode leaves the width
			// unconstrained, because SetRows sets it explicitly.
			_rectTr.GetComponent<ContentSizeFitter>().horizontalFit = _state.DrawingType == TooltipDrawingType.Text
				? ContentSizeFitter.FitMode.PreferredSize
				: ContentSizeFitter.FitMode.Unconstrained;

			switch (_state.DrawingType)
			{
				case TooltipDrawingType.Text:
					Text.text = _activeTooltip.State.Text;
					break;
				case TooltipDrawingType.Rows:
					SetRows(_activeTooltip.State.TooltipRows);
					break;
				case TooltipDrawingType.GetRows:
					// A missing or empty row source returns here, before the arrow, detail,
					// padding and pivot are updated below.
					if (_state.GetTooltipRows == null) return;
					ILabelPair[] rows = _state.GetTooltipRows();
					if (!rows.HasContent()) return;
					SetRows(rows);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// The arrow is shown unless the state hides it or has no alignment.
			_showArrow = (!_state.HideArrow && _state.Alignment != Alignment.None);
			_placementSettings.Arrow = _showArrow ? Arrow.rectTransform : null;

			// When this flag is true, the left detail is shown and the left padding grows from 8
			// to 10. The flag is true only when there is no arrow and TooltipRows is empty or
			// null.
			bool hideDetail = !_showArrow && !_state.TooltipRows.HasContent();
			Arrow.gameObject.SetActive(_showArrow);
			Detail.gameObject.SetActive(hideDetail);
			_rectTr.GetComponent<HorizontalOrVerticalLayoutGroup>().padding = new RectOffset(8 + (hideDetail ? 2 : 0), 8, 4, 4);
			
			_rectTr.SetPointerAlignment(_state.Alignment, _showArrow ? Arrow.rectTransform : null);
			// Keeps the pivot chosen by SetPointerAlignment so that LateUpdate can reapply it each
			// frame.
			_pivot = _rectTr.pivot;
		}

		/// <summary>
		/// Showing pops the tooltip up from scale zero over 0.2 s with an overshoot ease. Hiding
		/// shrinks it to zero over 0.2 s.
		/// </summary>
		private static void SetTooltipActive(bool active)
		{
			Fader.SetVisible(active);

			if (active)
			{
				_rectTr.localScale = Vector3.zero;
				_rectTr.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
			}
			else
			{
				_rectTr.localScale = Vector3.one;
				_rectTr.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InQuint);
			}
		}

		/// <summary>
		/// Replaces the shown rows with the given ones. An empty or null array deactivates the
		/// tooltip. Rows are added until the count of non-group rows reaches MaxRows, and group
		/// rows do not count toward that cap.
		/// </summary>
		internal static void SetRows(ILabelPair[] rows)
		{
			ClearRows();
			if (!rows.HasContent())
			{
				HasActiveTooltip.Value = false;
				return;
			}

			int rowCap = MaxRows;
			foreach (ILabelPair row in rows)
			{
				LabeledSymbol comp = _instance._rowPool.Get().Init(row, rowCap);
				comp.RectTr.SetParent(_rectTr);
				comp.RectTr.SetAsLastSibling();
				comp.RectTr.localScale = Vector3.one;
				comp.gameObject.SetActive(true);
				_instance._activeRows.Add(comp);
				if (_instance._activeRows.Count(r => r.Type != LabelPairType.Group) >= rowCap) break;
			}

			// Forces an immediate layout rebuild so the new rows are laid out in this same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTr);
			VerticalLayoutGroup layoutGroup = _rectTr.GetComponent<VerticalLayoutGroup>();
			// The width is the widest measured text plus the left and right padding plus 10,
			// capped at 400. For example, 250 + 8 + 8 + 10 = 276 gives 276. The measurement covers
			// all rows, including any past the row cap.
			float maxWidth =  (rows.HasContent() ? GetMaxWidth(rows) : 0) +
			                  layoutGroup.padding.left + layoutGroup.padding.right + 10; //10 extra due to precision issues
			
			_rectTr.SetDeltaWidth(Mathf.Min(MaxWidth, maxWidth));
		}

		/// <summary>
		/// Measures the widest text among these rows, adding 16 if any row has a colour or icon. It
		/// recurses into each group's items one indent level deeper, then returns the larger width
		/// plus 8 per indent level plus 20. For example, top-level text of 200 with icons gives
		/// 216, and a group whose widest item is 180 returns 180 + 8 + 20 = 208, so the result is
		/// max(216, 208) + 20 = 236.
		/// </summary>
		private static float GetMaxWidth(ILabelPair[] allRows, int indentLevel = 0)
		{
			if (!allRows.HasContent()) return 0;

			const float indent = 8;
			
			bool hasIcons = allRows.HasAny(r => r.Type is LabelPairType.Color or LabelPairType.Icon);
			string[] texts = GetAllText(allRows);
			LabelGroup[] groups = allRows.Where(r => r.Type == LabelPairType.Group).Select(g => (LabelGroup)g).ToArray();
			
			float rowsWidth = TextSizeMeasurer.MeasureWidths(_instance._text, texts).Max() + (hasIcons ? 16 : 0);
			float groupsWidth = groups.HasContent() ? groups.Select(g => GetMaxWidth(g.Items, indentLevel + 1)).Max() : 0;

			string[] GetAllText(ILabelPair[] rows) => rows.Select(GetText).ToArray();
			
			string GetText(ILabelPair pair)
			{
				switch (pair.Type)
				{
					case LabelPairType.Label:
					case LabelPairType.Icon:
					case LabelPairType.Color:
					case LabelPairType.MapObject:
						return pair.Label;
					case LabelPairType.Content:
						LabelContentPair contentPair = (LabelContentPair)pair;
						// A content row is measured as its label and content joined into one
						// string.
						return pair.Label + contentPair.Content;
					case LabelPairType.Group:
						// Group and separator rows count as empty text here. A group's width comes
						// from the recursive call instead.
						return string.Empty;
					case LabelPairType.Separator:
						return string.Empty;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return Mathf.Max(rowsWidth, groupsWidth) + indentLevel * indent + 20;
		}

		/// <summary>
		/// Returns every active row to the pool and empties the active list.
		/// </summary>
		internal static void ClearRows() => _instance._activeRows.ReturnToPoolAndClear(_instance._rowPool);

		/// <summary>
		/// Pushes a new user onto the stack, which makes it the visible tooltip at once. It stays
		/// shown until Kill is called on the returned user, or until a newer user is pushed.
		/// </summary>
		public static TooltipUser SetTooltip(TooltipState state) => SetTooltipUser(new TooltipUser(state));
		
		private static TooltipUser SetTooltipUser(TooltipUser tooltip)
		{
			_tooltipsUsers.Add(tooltip);
			RefreshCurrentTooltip();

			return tooltip;
		}
		
		/// <summary>
		/// Removes this user and refreshes the display. If it was the newest user, the previous one
		/// becomes visible again. An unknown user leaves the list unchanged, but the refresh still
		/// runs.
		/// </summary>
		internal static void KillState(TooltipUser user)
		{
			_tooltipsUsers.Remove(user);
			RefreshCurrentTooltip();
		}
	}
}
