/*
 * Builds and drives the sticky header row for one data-type section of the map object list. Init
 * must run first, because every Section lookup depends on the grid model and data type it stores.
 * Init then subscribes the row to that section's watchable values (open state, scroll position,
 * item counts) and to the grid model's attribute-view state, so later changes refresh the row's
 * visibility, size, counters and scroll buttons. Column grabs from the attribute view enable the
 * component, and LateUpdate then tracks the mouse each frame to report drag targets or apply
 * resizing. Drops resolve to a final column index and are raised through OnColumnRearranged.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Tooltip = Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
	public class ListHeaderRow : MonoBehaviour
	{
		[SerializeField] private Image _background;

		[SerializeField] private Image _icon; //icon of datatype
		[SerializeField] private Image _info_icon; //info icon showing overrides
		[SerializeField] private TextMeshProUGUI _labelText; //text of datatype
		[SerializeField] private Toggle _datatypeToggle; //toggle for opening/closing the section

		[SerializeField] private TextMeshProUGUI _objectCountText; //text for showing amount of objects

		[SerializeField] private Image _counterBg; //visual background for itemCounter

		[SerializeField] private Button _optionsButton; //show the options button

		//Loading bar
		[SerializeField] private Michsky.UI.ModernUIPack.UIManagerProgressBarLoop _loadingBar; //visualize data loading
		[SerializeField] private FadeableElement _loadingFader; //switch active for loading bar

		//Shadows
		[Space] [SerializeField] private FadeableElement _topShadow; //shadow between section layers

		[SerializeField] private FadeableElement _bottomShadow; //shadow between section layers

		[Space] [SerializeField] private RectTransform _attrScrollControllers; //controls for moving the attribute view
		[SerializeField] private Button _scrollLeftButton;
		[SerializeField] private Button _scrollRightButton;

		[Space]
		[SerializeField] private RectTransform _mainContainer; //attribute container

		[SerializeField] private ListRowAttributesView _attributesView; //horizontally scrollable attribute view


		private GridModel _gridModel;
		private DataType _dataType;
		private RectTransform _rectTr;
		public Action<DataType, int> OnColumnDragged;
		public Action<GridModel.Group.Column, int> OnColumnRearranged;
		public Action<DataType, GridModel.Group.Column> OnSortRows;

		/// <summary>
		/// Reads the live content offset, so it reflects tween progress rather than the section's
		/// stored target position.
		/// </summary>
		public float AttributesViewScrollX => _attributesView.Content.anchoredPosition.x;

		/// <summary>
		/// Looks up the section on every access, so it throws if the data type is missing from the
		/// settings dictionary.
		/// </summary>
		private GridModel.Group Section => _gridModel.DataTypeSettings[_dataType];
		private RectTransform _stickyHeadersParent;
		private ListRow _mockRow;
		private void ColumnDragged(int index)
		{
			OnColumnDragged?.Invoke(_dataType, index);
		}

		/// <summary>
		/// Cached lazily on first access.
		/// </summary>
		public RectTransform RectTr => _rectTr ??= gameObject.GetComponent<RectTransform>();
		public EventTrigger OptionsTrigger => _optionsButton.EnsureComponent<EventTrigger>();

		/// <summary>
		/// The data type and grid model are assigned first because every later Section access reads
		/// them.
		/// </summary>
		public ListHeaderRow Init(DataType dataType, GridModel gridModel, RectTransform stickyHeadersParent)
		{
			_stickyHeadersParent = stickyHeadersParent;
			_dataType = dataType;
			_gridModel = gridModel;
			_info_icon.gameObject.SetActive(false);

			//attributes
			if (Section.HasAttributes)
			{
				// Scroll buttons are re-evaluated whenever the section's scroll position changes,
				// including each step of TweenAttributesPosition.
				Section.AttributesPosition.OnValueChanged += UpdateScrollVisibility;
				Section.OnColumnRedraw += _attributesView.RedrawAttributes;
				UpdateScrollVisibility();

				//grab for resize
				_attributesView.OnColumnGrabbed += OnColumnGrabbed;
				//grab for rearranging
				_attributesView.OnColumnDropped += OnColumnDropped;
				_attributesView.OnColumnRearranged += OnColumnRearranged;
				_attributesView.OnSortRows += OnSortRows;
			}

			//attribute view position
			if (gridModel.AttributesViewEnabled)
			{
				_gridModel.AttributesViewActive.OnChanged += SetAttributesViewActive;
				_gridModel.LeftViewSize.OnChanged += SetSize;
				// Applies the current width once, because OnChanged only fires on later changes.
				SetSize(gridModel.LeftViewSize);

				// The left button passes +1, which moves content toward x = 0 and reveals earlier
				// columns.
				_scrollLeftButton.onClick.AddListener(() => ScrollAttributes(1));
				_scrollRightButton.onClick.AddListener(() => ScrollAttributes(-1));
			}

			//datatype toggle
			_datatypeToggle.onValueChanged.AddListener(isOpen =>
			{
				Section.IsOpen.Value = isOpen;
				RotateToggleArrow(isOpen);
			});
			_datatypeToggle.isOn = Section.IsOpen;
			RotateToggleArrow(Section.IsOpen);

			//labels and icon
			name = _dataType.Name(true).Capitalize();
			// Features use the feature-collection sprite instead of their own data-type sprite.
			_icon.sprite = _dataType == DataType.Feature
				? GeoType.FeatureCollection.Sprite()
				: _dataType.Sprite();
			_labelText.text = name;
			transform.SetParent(stickyHeadersParent);

			//this rect
			RectTr.SetAnchorAlignment(Alignment.Top).sizeDelta = Vector2.up * 20;

			//visibility and animations
			_loadingFader.VisibleAlpha = 0.5f;
			_loadingFader.HideImmediate();
			// The header cells are only built when the grid shows attributes and this section has
			// any.
			if (_gridModel.AttributesViewEnabled && Section.HasAttributes)
				_attributesView.InitHeader(Section);
			
			SetAttributesViewActive(_gridModel.AttributesViewActive);

			//counts
			UpdateItemCounters();
			Section.TotalCount.OnValueChanged += UpdateItemCounters;
			Section.FilteredCount.OnValueChanged += UpdateItemCounters;
			Section.IsDeActiveByFiltersCount.OnValueChanged += UpdateItemCounters;
			Section.IsDeActiveByLayerCount.OnValueChanged += UpdateItemCounters;
			Section.IsDeActiveBySecondaryOverride.OnValueChanged += UpdateItemCounters;
			Section.IsDeActiveByCustomOverrideCount.OnValueChanged += UpdateItemCounters;

			SetTheme(ApplicationSettings.Theme.UiStyle);
			return this;
		}

		/// <summary>
		/// Renames the placeholder row so it carries the data type in the hierarchy.
		/// </summary>
		public void SetFollowRow(ListRow mockRow)
		{
			_mockRow = mockRow;
			_mockRow.name = $"--{_dataType}--";
		}


		public void SetTheme(IUiStyle style)
		{
			_background.color = style.UiMedium;
			_icon.color = style.UiMainFontColor;
			_labelText.StyleText(TextType.Menu);
			_counterBg.color = style.UiMedium;
			_objectCountText.color = style.UiMainFontColor;
			// Colors the counter background's second child, so the prefab must have at least two
			// children there.
			_counterBg.transform.GetChild(1).GetComponent<Image>().color = style.UiMedium;
			_loadingBar.StyleProgressBarMainColor(style);
			_datatypeToggle.SetSelectableColors(SelectableStyle.Icon);
			_topShadow.GetComponent<Image>().color = style.UiDark.Alpha(.75f);
			_bottomShadow.GetComponent<Image>().color = style.UiDark.Alpha(.75f);
			foreach (var scrollButton in new[] {_scrollLeftButton, _scrollRightButton})
			{
				scrollButton.SetSelectableColors(SelectableStyle.Icon);
				scrollButton.transform.GetChild(0).GetComponent<Image>().color = style.UiMedium;
			}
		}

		/// <summary>
		/// Deferred through InputHandler.CallNextFrame. Sections without attributes keep the
		/// attribute view, scroll controls and options button hidden even when the view is active.
		/// SetSize is re-run because its layout depends on AttributesViewActive.
		/// </summary>
		private void SetAttributesViewActive(bool active)
		{
			InputHandler.Instance.CallNextFrame(() =>
			{
				var bActive = active && Section.HasAttributes;
				_attributesView.gameObject.SetActive(bActive);
				_attrScrollControllers.gameObject.SetActive(bActive);
				_optionsButton.gameObject.SetActive(bActive);
				SetSize(_gridModel.LeftViewSize);
			}, 1);
		}

		/// <summary>
		/// When the attribute view is active, the main container is pinned left at width leftSize
		/// and the attribute view starts at that offset, so the two sit side by side. Otherwise the
		/// container stretches across the whole row.
		/// </summary>
		private void SetSize(float leftSize)
		{
			if (_gridModel.AttributesViewActive)
			{
				_mainContainer
					.RectTr()
					.SetAnchorAlignment(Alignment.Left)
					.sizeDelta = Vector2.right * leftSize;
				_attributesView.RectTr.offsetMin = Vector2.right * leftSize;
			}
			else
			{
				_mainContainer.RectTr().Stretch();
			}
		}

		/// <summary>
		/// Moves the content by 100 units per click, clamped between minX and 0. For example, with
		/// content 600 wide and container 400, minX is -200; pressing right at -150 gives -250,
		/// which clamps to -200. The move goes through the section's tween, so other rows observing
		/// AttributesPosition follow along.
		/// </summary>
		private void ScrollAttributes(int direction)
		{
			var contentWidth = _attributesView.Content.rect.width; // width of the scrolling content
			var containerWidth = _attributesView.RectTr.rect.width; // width of the visible container
			const int scrollSpeed = 100;
			var minX = -(contentWidth - containerWidth);
			var newX = Mathf.Clamp(_attributesView.Content.anchoredPosition.x + direction * scrollSpeed, minX, 0);
			Section.TweenAttributesPosition(newX);
		}

		/// <summary>
		/// Unity calls this from OnEnable and OnRectTransformDimensionsChange, which can run before
		/// Init, so it returns quietly while the model or section is not yet available.
		/// </summary>
		private void UpdateScrollVisibility()
		{
			if (_gridModel == null)
				return;
			if (!_gridModel.DataTypeSettings.ContainsKey(_dataType))
				return;
			var section = _gridModel.DataTypeSettings[_dataType];
			if (section == null)
				return;
			if (!_gridModel.AttributesViewEnabled || !section.HasAttributes)
				return;

			var currentX = (float) _gridModel.DataTypeSettings[_dataType].AttributesPosition;
			var minX = -(_attributesView.Content.rect.width - _attributesView.RectTr.rect.width);
			// The left button shows while content is shifted left of 0. The right button shows
			// until the content's right edge reaches the container's.
			_scrollLeftButton.gameObject.SetActive(currentX < 0); //take amount of hidden elements
			_scrollRightButton.gameObject.SetActive(currentX > minX);
		}

		/// <summary>
		/// Two cases. When nothing is filtered out, the count is Total minus layer, secondary and
		/// custom deactivations, shown over FilteredCount: total 10, layer 2, custom 1 gives
		/// "7/10". Otherwise filter deactivations are subtracted too: total 10, filters 2, layer 1
		/// gives "7/10", and a result equal to Total shows just "10".
		/// </summary>
		private void UpdateItemCounters()
		{
			var tooltipText = "";

			var objectCount = 0;
			if (Section.FilteredCount.Value == Section.TotalCount.Value)
			{
				if (Section.IsDeActiveByFiltersCount == 0 &&
				    Section.IsDeActiveByLayerCount == 0 &&
				    Section.IsDeActiveBySecondaryOverride == 0 &&
				    Section.IsDeActiveByCustomOverrideCount == 0)
				{
					_objectCountText.text = $"{Section.FilteredCount}";
					// This text is never empty, so in inspector view the info icon appears even
					// when everything is visible.
					tooltipText += $"All {Section.DataType.Name(false, true)} are visible";
				}
				else
				{
					tooltipText = DisableItemCount(tooltipText);
					objectCount = Section.TotalCount -
					              Section.IsDeActiveByLayerCount -
					              Section.IsDeActiveBySecondaryOverride -
					              Section.IsDeActiveByCustomOverrideCount;
					_objectCountText.text = $"{objectCount}/{Section.FilteredCount}";
				}

				//set tooltip

				if (tooltipText != "" && _gridModel.IsInspectorView)
				{
					_info_icon.gameObject.SetActive(true);
					var iconRect = _info_icon.rectTransform;
					iconRect.SetTooltip(Tooltip.TooltipState.PointToRectTransform(tooltipText, iconRect, Alignment.Right));
				}
			}
			else
			{
				tooltipText = DisableItemCount(tooltipText);

				if (tooltipText != "" && _gridModel.IsInspectorView)
				{
					_info_icon.gameObject.SetActive(true);
					var iconRect = _info_icon.rectTransform;
					iconRect.SetTooltip(Tooltip.TooltipState.PointToRectTransform(tooltipText, iconRect, Alignment.Right));
				}

				objectCount = Section.TotalCount - Section.IsDeActiveByLayerCount -
				              Section.IsDeActiveBySecondaryOverride -
				              Section.IsDeActiveByCustomOverrideCount -
				              Section.IsDeActiveByFiltersCount;
				_objectCountText.text = objectCount == Section.TotalCount.Value
						? $"{Section.TotalCount}" //use short form if nothing is overridden
						: $"{objectCount}/{Section.TotalCount}" //use long form if overrides are active
						;
			}

			// Forces an immediate layout rebuild so the counter background fits the new text width
			// in the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_counterBg.RectTr());
		}


		private bool IsResizingColumn => _resizingCell != null;

		/// <summary>
		/// Records the cell's left edge so LateUpdate can derive width from the mouse position.
		/// </summary>
		private void OnColumnResizeGrabbed(ListAttributeCell column)
		{
			_resizingCell = column;
			_leftTableBounds = column.RectTr.GetRectBounds().Left;
			// Enabling the component lets LateUpdate run while a column is handled.
			enabled = true;
		}

		private void OnColumnResizeEnd()
		{
			_resizingCell = null;
		}

		private bool IsDraggingColumn => _grabbedCell?.IsDragged ?? false;

		private void OnColumnGrabbed(ListAttributeCell column)
		{
			_grabbedCell = column;
			enabled = true;
		}

		/// <summary>
		/// Sending -1 through ColumnDragged first reports that the drag has ended.
		/// </summary>
		private void OnColumnDropped()
		{
			ColumnDragged(-1);
			var indexTarget = GetIndexTarget();
			if (_grabbedCell.Column.OrderIndex == indexTarget)
				return; //column was not moved
			OnColumnRearranged?.Invoke(_grabbedCell.Column, indexTarget);
			_grabbedCell = null;
		}

		/// <summary>
		/// Get the index for the new position
		/// </summary>
		/// <returns></returns>
		private int GetIndexTarget()
		{
			var mouseX = UnityEngine.Input.mousePosition.x;
			var attributeCells = _attributesView.Cells.OrderBy(c => c.Column.OrderIndex).ToArray();
			var cellMiddlePoints = new float[attributeCells.Length];
			for (var i = 0; i < attributeCells.Length; i++)
			{
				var cell = attributeCells[i];
				cellMiddlePoints[i] = cell.RectTr.position.x +
				                      cell.RectTr.sizeDelta.x * cell.RectTr.pivot.x;
			}

			if (mouseX >= cellMiddlePoints.GetLast())
			{
				return attributeCells.GetLast().Column.OrderIndex;
			}

			if (mouseX <= cellMiddlePoints.GetFirst())
			{
				return attributeCells.GetFirst().Column.OrderIndex;
			}

			if (attributeCells.Length >= 2)
			{
				for (var i = 0; i < cellMiddlePoints.Length - 1; i++)
				{
					if (!(mouseX > cellMiddlePoints[i]) || !(mouseX < cellMiddlePoints[i + 1])) continue;

					return attributeCells[i].Column.OrderIndex;
				}
			}

			// Reached when the cursor sits exactly on a middle point.
			throw new ArgumentOutOfRangeException("Cannot get new index");
		}

		[UsedImplicitly]
		private void LateUpdate()
		{
			if (IsDraggingColumn)
			{
				var index = GetIndexTarget();
				// Targets past the grabbed column are shifted by one: grabbed at 1 and target 3
				// reports 4, while target 0 reports 0.
				ColumnDragged(index + (index > _grabbedCell.Column.OrderIndex ? 1 : 0));
			}

			if (IsResizingColumn)
			{
				var mouseX = UnityEngine.Input.mousePosition.x;
				var uncappedWidth = mouseX - _leftTableBounds;
				// Only a lower bound applies, because the upper clamp equals the value itself. A
				// mouse 30 px right of the left edge gives 30, raised to MinWidth when that is
				// larger.
				var newWidth = Mathf.Clamp(uncappedWidth, ListAttributeCell.MinWidth, uncappedWidth);
				_resizingCell.Column.Size.Value = newWidth;
			}
		}


		/// <summary>
		/// Each shadow is shown only when requested and the section is open.
		/// </summary>
		public void SetShadows(bool topShadow, bool bottomShadow)
		{
			_topShadow.SetVisible(topShadow && _gridModel.DataTypeSettings[_dataType].IsOpen);
			_bottomShadow.SetVisible(bottomShadow && _gridModel.DataTypeSettings[_dataType].IsOpen);
		}


		/// <summary>
		/// Set by OnColumnResizeGrabbed and cleared by OnColumnResizeEnd; being non-null is what
		/// drives resizing in LateUpdate.
		/// </summary>
		private ListAttributeCell _resizingCell;
		private float _leftTableBounds;
		/// <summary>
		/// Kept after a drop with no move; IsDraggingColumn also checks the cell's IsDragged flag.
		/// </summary>
		private ListAttributeCell _grabbedCell;
		public Action OnDestroying;

		/// <summary>
		/// Appends one newline-terminated line per nonzero deactivation count, in order: filters,
		/// layers, tag or selection, manual. Filters 3 and manual 1 add two lines. With all counts
		/// zero, the input is returned unchanged.
		/// </summary>
		public string DisableItemCount(string tooltipText)
		{
			var type = Section.DataType.Name(false, true);
			if (Section.IsDeActiveByFiltersCount != 0)
			{
				var filterCounter = Section.IsDeActiveByFiltersCount;
				tooltipText += $"{filterCounter} {type} are hidden by filters" + Environment.NewLine;
			}

			if (Section.IsDeActiveByLayerCount != 0)
			{
				var layerCounter = Section.IsDeActiveByLayerCount;
				tooltipText += $"{layerCounter} {type} are hidden by layers" + Environment.NewLine;
			}

			if (Section.IsDeActiveBySecondaryOverride != 0)
			{
				var overrideCounter = Section.IsDeActiveBySecondaryOverride;
				tooltipText += $"{overrideCounter} {type} are hidden by tag or selection" + Environment.NewLine;
			}

			if (Section.IsDeActiveByCustomOverrideCount != 0)
			{
				var overrideCounter = Section.IsDeActiveByCustomOverrideCount;
				tooltipText += $"{overrideCounter} {type} are hidden manually" + Environment.NewLine;
			}

			return tooltipText;
		}

		[UsedImplicitlyAttribute]
		private void OnEnable()
		{
			UpdateScrollVisibility();
		}

		[UsedImplicitlyAttribute]
		private void OnRectTransformDimensionsChange()
		{
			UpdateScrollVisibility();
		}


		[UsedImplicitlyAttribute]
		private void OnDestroy()
		{
			// Lets subscribers react before this row is destroyed.
			OnDestroying?.Invoke();
		}

		private void RotateToggleArrow(bool isOpen)
		{
			// Rotates the toggle's first child, passing two fixed angles selected by isOpen.
			ComponentStyling.RotateArrowIcon(_datatypeToggle.transform.GetChild(0).RectTr(), isOpen, -90f, -180f, true);
		}
	}
}
