/*
 * Builds a scrollable tab view in which each tab's content is wrapped in a masked container under
 * the scroll rect's content and laid out by a grid. Each header button is wired to SetTab. Init
 * has to run first, because the Unity callbacks do nothing until it sets _isInitialized. After
 * that, OnResize and OnEnable drive FitCells. FitCells picks a row or column layout, sizes the
 * cells so that as many tabs as fit at MinTabSize are shown, and toggles the optional in-container
 * header labels. It ends by calling SetTab, which scrolls to the focused tab. Clear destroys the
 * generated objects and resets every tab array to empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Core.Utils;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents
{
	[RequireComponent(typeof(RectTransform))]
	public class InfoPanelTabsRect : MonoBehaviour
	{
		#region IMPLEMENTATION - Tabs/Headers setup
		
		[SerializeField] private RectTransform _tabsButtonRoot;
		/// <summary>
		/// Header label rects that Init creates, one inside each container; these are separate from
		/// the clickable header buttons.
		/// </summary>
		private RectTransform[] _tabHeaders;
		public TabsSetupSettings Settings;
		
		public RectTransform RectTransform => GetComponent<RectTransform>();
		[SerializeField] private ScrollRect _scrollRect;
		public RectTransform TabsRoot => ScrollRect.content;
		public ScrollRect ScrollRect => _scrollRect;
		private GridLayoutGroup _gridLayoutGroup;
		/// <summary>
		/// Index last passed to SetTab, starting at 0; FitCells reapplies it after every relayout.
		/// </summary>
		private int _focusIndex;
		/// <summary>
		/// Set by FitCells and never below 1; a value above 1 means several tabs share the
		/// viewport.
		/// </summary>
		private int _visibleTabs;
		private float _targetHorizontalScroll;
		private float _targetVerticalScroll;
		private Button[] TabButtons { get; set; }
		private RectTransform[] TabContainers { get; set; }
		public RectTransform[] TabContent { get; private set; }
		public int TabCount => TabButtons?.Length ?? 0;

		public event Action OnResize; 

		public static RectTransform TabHeaderConstructor(string content, RectTransform parent)
		{
			return TabHeaderConstructor(new IconLabelPair(content), parent);
		}

		/// <summary>
		/// Uses the icon overload only when the pair carries an icon; otherwise the button shows
		/// only its label.
		/// </summary>
		public static RectTransform TabHeaderConstructor(IconLabelPair content, RectTransform parent)
		{
			var tabButtonGameObject =
				(content.Icon == null
					? UiSetupProvider.NewButtonObject(content.Label, parent, content.Label)
					: UiSetupProvider.NewButtonObject(content.Label, parent, content.Icon, content.Label));
			return tabButtonGameObject.RectTr();
		}

		/// <summary>
		/// Builds the header buttons under _tabsButtonRoot rather than under parent, and passes
		/// false so that Init gives them a horizontal layout.
		/// </summary>
		public InfoPanelTabsRect Init(RectTransform parent, string[] headers, RectTransform[] tabs,
			TabsSetupSettings settings)
		{
			return Init(parent, headers.Select(l => TabHeaderConstructor(new IconLabelPair(l), _tabsButtonRoot)).ToArray(),
				tabs, false, settings);
		}

		public InfoPanelTabsRect Init(RectTransform parent, IconLabelPair[] headers, RectTransform[] tabs,
			TabsSetupSettings settings)
		{
			return Init(parent,
				headers.Select(h => TabHeaderConstructor(h, _tabsButtonRoot)).ToArray(),
				tabs, false, settings);
		}

		/// <summary>
		/// Passes true because the headers already exist, so their layout is left untouched.
		/// </summary>
		public InfoPanelTabsRect Init(RectTransform[] headers, RectTransform[] tabs, TabsSetupSettings settings)
		{
			return Init(transform.RectTr(), headers, tabs, true, settings);
		}

		public InfoPanelTabsRect Init(RectTransform parent, RectTransform[] headers, RectTransform[] tabs,
			bool preConstructedHeaders, TabsSetupSettings settings)
		{
			gameObject.name = "TabsRect";
			// A count mismatch is only logged, and setup carries on.
			if (headers.Length != tabs.Length)
				Debug.LogError("TabsRect: headers and content doesn't match");
			TabButtons = headers.Select(t => t.EnsureComponent<Button>()).ToArray();
			TabContent = tabs;
			Settings = settings;

			transform.SetParent(parent);

			for (var buttonIndex = 0; buttonIndex < headers.Length; buttonIndex++)
			{
				// Copies the loop index so that each click listener captures its own tab number
				// instead of the shared loop variable.
				var i = buttonIndex;
				headers[buttonIndex].EnsureComponent<Button>().onClick.AddListener(() => SetTab(i));
			}

			if (!preConstructedHeaders)
				UiSetupProvider.SetSimpleHorizontalLayout(TabButtons.Select(b => b.RectTr()).ToArray());

			// A scroll view is created only when none was assigned in the inspector.
			if (_scrollRect == null) _scrollRect = UiSetupProvider.NewScrollViewObject("ScrollRect", RectTransform);
			ScrollRect.movementType = ScrollRect.MovementType.Clamped;


			var tabHeaders = new List<RectTransform>();
			var tabContainers = new List<RectTransform>();
			for (var index = 0; index < tabs.Length; index++)
			{
				var content = tabs[index];
				var pad = Settings.TabPadding;

				// Container object
				var container =
					UiSetupProvider.NewRectTransformObject($"{headers[index].name}_container", TabsRoot, null);
				container.EnsureComponent<Canvas>(); // apparently, and idk why, this solves rendering issues O_o
				container.EnsureComponent<GraphicRaycaster>();
				// RectMask2D clips the tab content to its container, which is inset on all sides
				// by TabPadding.
				container.EnsureComponent<RectMask2D>();
				container.Stretch();
				container.SetOffset(pad);
				tabContainers.Add(container);


				// Headers
				var header = UiSetupProvider.NewRectTransformObject("Header", container);
				// The header label text is the name of the corresponding header object.
				var text = (TMPro.TMP_Text)UiSetupProvider.NewTextObjectTMP("Text", header, headers[index].name);
				text.alignment = TMPro.TextAlignmentOptions.MidlineLeft;

				var textRect = text.rectTransform.Stretch();
				textRect.Stretch();
				// Indents the label from the left by the horizontal padding.
				textRect.offsetMin = Vector2.right * pad.x;


				content.SetParent(container);
				content.RectTr().localScale = Vector3.one;
				UiSetupProvider.SetHeaderAndContentLayout(settings.TabHeaderHeight, header, content);
				content.Stretch();
				tabHeaders.Add(header);

				// Removes the button's background sprite.
				TabButtons[index].GetComponent<Image>().sprite = null;
			}

			_tabHeaders = tabHeaders.ToArray();
			TabContainers = tabContainers.ToArray();

			// DrawBorders is true unless the display mode is Buttons. Each border image is kept in
			// _borders so that SetTheme can recolour it later.
			if (Settings.DrawBorders)
			{
				foreach (var container in _tabHeaders)
					DrawBorder(Alignment.Bottom, container);

				foreach (var container in TabContainers)
				{
					DrawBorder(Alignment.Top, container);
					DrawBorder(Alignment.Bottom, container);
					DrawBorder(Alignment.Left, container);
					DrawBorder(Alignment.Right, container);
				}
			}


			// Init scroll rect
			_gridLayoutGroup = TabsRoot.gameObject.EnsureComponent<GridLayoutGroup>();
			// Starts as a single row; FitCells may switch the grid to a single column.
			_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			_gridLayoutGroup.constraintCount = 1;
			// Fits the content to the grid's preferred size, so the scroll range covers every
			// cell.
			TabsRoot.SetContentSizeFitter(ContentSizeFitter.FitMode.PreferredSize,
				ContentSizeFitter.FitMode.PreferredSize);

			// Loading icon
			var loadingImage = UiSetupProvider
				.NewImageObject("LoadingIcon", RectTransform, Color.white, new Texture2D(2, 2).GetSprite());
			// The 2x2 placeholder texture only gives the image a sprite; SetTheme replaces it with
			// the style's loading sprite.
			loadingImage.preserveAspect = true;
			loadingImage.SetNativeSize();
			_loadingIcon = loadingImage.rectTransform;
			_loadingIcon.pivot = Vector2.one * .5f;
			
			_loadingIcon.SetAnchors(Vector2.one * .5f).ResetOffset();

			// Viewport
			ScrollRect.viewport.Stretch();

			// Fixed display modes set the headers once here, while Dynamic mode is handled on
			// every FitCells call.
			if ((settings.TabNavigationDisplay != TabsSetupSettings.TabNavigationDisplayOptions.Dynamic))
				UpdateTabHeaders();
			
			// FitCells is subscribed for later resizes and also run once now, so the grid is sized
			// before the first SetTab.
			OnResize += FitCells;
			FitCells();
			// While the object is active, showing the content is deferred to the next frame.
			if (gameObject.activeSelf)
				InputHandler.Instance.CallNextFrame(() => DisplayContent(true));
			else
				DisplayContent(true);

			// This call runs before _isInitialized is set, so only the scroll rect is styled here.
			SetTheme(ApplicationSettings.Theme.UiStyle);
			_isInitialized = true;
			return this;
		}

		[UsedImplicitly]
		private void OnDestroy()
		{
			// Lets OnRectTransformDimensionsChange skip OnResize while the object is being torn
			// down.
			_isDestroyed = true;
		}

		/// <summary>
		/// Unhooks and empties the tab arrays and destroys their objects; borders and header lists
		/// are emptied too.
		/// </summary>
		public void Clear()
		{
			if (TabButtons != null)
				foreach (var button in TabButtons)
					button.onClick.RemoveAllListeners();

			TabButtons = Array.Empty<Button>();
			TabContainers = Array.Empty<RectTransform>();
			TabContent = Array.Empty<RectTransform>();
			_tabHeaders = Array.Empty<RectTransform>();
			_borders.Clear();
			// Destroying the root children removes the header buttons and the containers, together
			// with the content parented inside them.
			_tabsButtonRoot.DestroyChildren();
			ScrollRect.content.DestroyChildren();
		}

		private readonly List<Image> _borders = new List<Image>();

		/// <summary>
		/// Adds a border 1 unit thick on the given side and records the image for theming.
		/// </summary>
		[SuppressMessage("ReSharper", "ParameterHidesMember")]
		private void DrawBorder(Alignment alignment, RectTransform container) =>
			_borders.Add(container.AddBorder(alignment, 1f, false));


		public void SetTheme(IUiStyle style)
		{
			ScrollRect?.StyleScrollRect(style);
			// Everything below this check uses objects that Init creates, so before Init only the
			// scroll rect is styled.
			if (!_isInitialized) return;
			var image = _loadingIcon.GetComponent<Image>();
			image.sprite = style.UiIcons.Loading;
			image.color = style.IconColor;
			RefreshTabColors();

			foreach (var border in _borders)
				border.color = style.UiBorderColor;

			foreach (var header in _tabHeaders)
			{
				foreach (var text in header.GetComponentsInChildren<TMPro.TMP_Text>())
				{
					text.StyleText(TextType.Regular);
					text.SetAlpha(.8f);
				}
			}

			// Headers are requested only when more than one tab is visible; the Buttons and
			// Headers modes override this request inside UpdateTabHeaders.
			UpdateTabHeaders(_visibleTabs > 1);
		}

		#endregion

		#region IMPLEMENTATION - Helper methods
		
		/// <summary>
		/// The button at _focusIndex gets the Focus style and every other button gets Unfocus.
		/// </summary>
		private void RefreshTabColors()
		{
			for (var i = 0; i < TabButtons.Length; i++)
			{
				var tabButton = TabButtons[i];
				var focus = i == _focusIndex;
				tabButton.SetSelectableColors(focus ? SelectableStyle.Focus : SelectableStyle.Unfocus);
			}
		}

		/// <summary>
		/// The content root and the loading icon are always in opposite states.
		/// </summary>
		private void DisplayContent(bool show)
		{
			TabsRoot.gameObject.SetActive(show);
			_loadingIcon.gameObject.SetActive(!show);
		}
		#endregion
		#region IMPLEMENTATION - MonoBehaviour
		[UsedImplicitly]
		private void OnRectTransformDimensionsChange()
		{
			// Resize events are ignored before Init and while the object is inactive or destroyed.
			if (!_isInitialized) return;
			if (!gameObject.activeInHierarchy || _isDestroyed) return;
			OnResize?.Invoke();
		}

		[UsedImplicitly]
		private void OnEnable()
		{
			// Re-showing the content and refitting keeps the layout matched to the current
			// viewport after re-enabling.
			if (!_isInitialized) return;
			DisplayContent(true);
			OnResize?.Invoke();
		}

		
		#endregion
		#region IMPLEMENTATION - Layout
		
		/// <summary>
		/// Example for a horizontal layout with a 500x300 viewport, MinTabSize.x of 200 and 4 tabs:
		/// (int)(500/200) = 2, and min(4, 2) = 2 visible tabs, giving cells of 250x300. A 150-wide
		/// viewport gives 0, which the Max raises to 1 tab at the full width.
		/// </summary>
		private void FitCells()
		{
			// Returns without changes while the object itself is inactive.
			if (gameObject?.activeSelf != true) return;
			var cellWidth = 0f;
			var cellHeight = 0f;
			var viewportSize = ScrollRect.viewport.rect.size;


			var constraint = GridLayoutGroup.Constraint.FixedRowCount;
			switch (Settings.ScrollDirection)
			{
				case TabsSetupSettings.ScrollDirectionOptions.Dynamic:
					// In Dynamic mode a wider (or square) viewport lays the tabs out in a row, and
					// a taller one lays them out in a column.
					constraint = viewportSize.x >= viewportSize.y
						? GridLayoutGroup.Constraint.FixedRowCount
						: GridLayoutGroup.Constraint.FixedColumnCount;
					break;
				case TabsSetupSettings.ScrollDirectionOptions.Horizontal:
					constraint = GridLayoutGroup.Constraint.FixedRowCount;
					break;
				case TabsSetupSettings.ScrollDirectionOptions.Vertical:
					constraint = GridLayoutGroup.Constraint.FixedColumnCount;
					break;
			}

			switch (constraint)
			{
				// Vertical
				case GridLayoutGroup.Constraint.FixedColumnCount:
					_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
					// Same rule as the horizontal case, applied to heights.
					_visibleTabs = Mathf.Max(
						Mathf.Min(TabContent.Length, (int)(viewportSize.y / Settings.MinTabSize.y)), 1);
					cellHeight = viewportSize.y / _visibleTabs;
					if (cellHeight < Settings.MinTabSize.y) cellHeight = viewportSize.y;
					cellWidth = viewportSize.x;

					// A scrollbar handle is shown only on the scrolling axis, and only when more
					// than one tab is visible.
					ScrollRect.horizontalScrollbar.handleRect.gameObject.SetActive(false);
					ScrollRect.verticalScrollbar.handleRect.gameObject.SetActive(_visibleTabs > 1);
					break;

				// Horizontal
				case GridLayoutGroup.Constraint.FixedRowCount:
					_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
					_visibleTabs = Mathf.Max(
						Mathf.Min(TabContent.Length, (int)(viewportSize.x / Settings.MinTabSize.x)), 1);
					cellWidth = viewportSize.x / _visibleTabs;
					if (cellWidth < Settings.MinTabSize.x) cellWidth = viewportSize.x;
					cellHeight = viewportSize.y;

					ScrollRect.horizontalScrollbar.handleRect.gameObject.SetActive(_visibleTabs > 1);
					ScrollRect.verticalScrollbar.handleRect.gameObject.SetActive(false);
					break;
			}

			_gridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);

			var show = _visibleTabs > 1;
			if (Settings.TabNavigationDisplay == TabsSetupSettings.TabNavigationDisplayOptions.Dynamic)
				UpdateTabHeaders(show);
			// Re-scrolls to the focused tab using the new cell size.
			SetTab(_focusIndex);
		}

		/// <summary>
		/// Buttons mode forces the headers off, Headers mode forces them on, and Dynamic uses the
		/// argument. Content is inset by TabPadding and, when a header shows, also by
		/// TabHeaderHeight at the top. For example, padding (5,5) with a header gives an offsetMax
		/// of (-5,-25).
		/// </summary>
		public void UpdateTabHeaders(bool active = true)
		{
			switch (Settings.TabNavigationDisplay)
			{
				case TabsSetupSettings.TabNavigationDisplayOptions.Buttons:
					active = false;
					break;
				case TabsSetupSettings.TabNavigationDisplayOptions.Headers:
					active = true;
					break;
			}

			for (var i = 0; i < _tabHeaders.Length; i++)
			{
				var header = _tabHeaders[i];
				// TabContent is indexed in parallel with _tabHeaders, one entry per tab.
				var content = TabContent[i];
				
				header.gameObject.SetActive(active);
				if (active) 
					UiSetupProvider.SetHeaderAndContentLayout(Settings.TabHeaderHeight, header, content);
				content.Stretch();
				content.offsetMin = Settings.TabPadding;
				content.offsetMax = active
					? new Vector2(-Settings.TabPadding.x, -Settings.TabPadding.y - Settings.TabHeaderHeight)
					: -Settings.TabPadding;
			}
		}

		/// <summary>
		/// The icon is the first child Image that is not on the button object; the button's own
		/// Image is used when no such child exists.
		/// </summary>
		public void UpdateTabIcon(int index, Sprite sprite)
		{
			var button = TabButtons[index];
			var images = button.GetComponentsInChildren<Image>();
			var icon = images.FirstOrDefault(img => img.gameObject != button.gameObject) ?? images.FirstOrDefault();
			icon.sprite = sprite;
		}
		#endregion

		#region IMPLEMENTATION - Tabs
		/// <summary>
		/// Fired on every SetTab call, including the reapplication at the end of each FitCells.
		/// </summary>
		public Action<int> OnTabActivated;
		
		/// <summary>
		/// The scroll target is the tab's offset divided by the overflow, clamped to 0..1. For
		/// example, with 250-wide cells, 4 tabs and a 500-wide scroll rect, tab 1 gives 250 / (1000
		/// - 500) = 0.5 and tab 2 gives 1.
		/// </summary>
		public void SetTab(int tabIndex)
		{
			_focusIndex = tabIndex;
			OnTabActivated?.Invoke(tabIndex);
			RefreshTabColors();

			switch (_gridLayoutGroup.constraint)
			{
				case GridLayoutGroup.Constraint.FixedColumnCount:
					var contentHeight = _gridLayoutGroup.cellSize.y * TabContent.Length;
					_targetVerticalScroll =
						Mathf.Max(0,
							Math.Min(_gridLayoutGroup.cellSize.y * tabIndex /
							         (contentHeight - ScrollRect.RectTr().rect.height), 1f));
					// A vertical normalized position of 1 is the top of a ScrollRect, so the value
					// is flipped.
					_targetVerticalScroll = Mathf.Abs(_targetVerticalScroll - 1); // just how scrolling works
					break;
				case GridLayoutGroup.Constraint.FixedRowCount:
					var contentWidth = _gridLayoutGroup.cellSize.x * TabContent.Length;
					_targetHorizontalScroll =
						Mathf.Max(0,
							Math.Min(_gridLayoutGroup.cellSize.x * tabIndex /
							         (contentWidth - ScrollRect.RectTr().rect.width), 1f));
					break;
			}

			// Both axes are assigned, and the axis that was not recomputed keeps its last target.
			ScrollRect.horizontalNormalizedPosition = _targetHorizontalScroll;
			ScrollRect.verticalNormalizedPosition = _targetVerticalScroll;
		}
		#endregion

		private RectTransform _loadingIcon;
		private bool _preConstructedHeader;
		private bool _isInitialized;
		private bool _isDestroyed;
	}

	/// <summary>
	/// Holds the layout options that InfoPanelTabsRect reads in Init, FitCells and
	/// UpdateTabHeaders.
	/// </summary>
	public class TabsSetupSettings
	{
		/// <summary>
		/// Backs LockedHorizontal: button navigation, horizontal scrolling, zero padding and a zero
		/// MinTabSize.
		/// </summary>
		private TabsSetupSettings()
		{
			TabNavigationDisplay = TabNavigationDisplayOptions.Buttons;
			ScrollDirection = ScrollDirectionOptions.Horizontal;
		}

		/// <summary>
		/// Always picks the Dynamic scroll direction; the display mode defaults to Dynamic.
		/// </summary>
		public TabsSetupSettings(Vector2 minTabSize, Vector2 tabPadding,
			TabNavigationDisplayOptions tabDisplay = TabNavigationDisplayOptions.Dynamic)
		{
			MinTabSize = minTabSize;
			TabPadding = tabPadding;
			TabNavigationDisplay = tabDisplay;
			ScrollDirection = ScrollDirectionOptions.Dynamic;
		}

		/// <summary>
		/// Returns a new instance on each access.
		/// </summary>
		public static TabsSetupSettings LockedHorizontal => new TabsSetupSettings();

		public TabNavigationDisplayOptions TabNavigationDisplay;
		public ScrollDirectionOptions ScrollDirection;
		public Vector2 TabPadding = Vector2.zero;

		public float TabButtonHeight => 25;
		public float TabHeaderHeight => 20;
		public Vector2 MinTabSize { get; }
		public bool DrawBorders => TabNavigationDisplay != TabNavigationDisplayOptions.Buttons;

		public enum ScrollDirectionOptions
		{
			Dynamic,
			Horizontal,
			Vertical
		}

		public enum TabNavigationDisplayOptions
		{
			Dynamic,
			Buttons,
			Headers
		}
	}
}
