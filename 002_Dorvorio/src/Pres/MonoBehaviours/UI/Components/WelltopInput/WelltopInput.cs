/*
 * Provides a dropdown-style Unity control for choosing one welltop: a searchable dropdown picks a
 * plot source, and that source's welltops, grouped by category, are shown as side-by-side columns
 * of pooled item buttons. Clicking a button selects its welltop and raises OnValueChanged.
 * InitWithSourceSelection must run first because it sets the wellbore, and control then goes
 * SetSourceForced, Init, SetFilterDepthRange, Redraw. Redraw rebuilds the buttons, dims welltops
 * outside the depth filter and re-applies the previous selection. The category with the most
 * welltops controls the height, and every column's content takes that height; the panel opens and
 * closes with a DOTween size animation.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Startup;
using Dorvorio.Pres.Theme;
using Dorvorio.Models.WellLogs;
using Dorvorio.Models.NOD.Wells;
using DG.Tweening;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.WelltopInput
{
   public class WelltopInput : MonoBehaviour
   {
      private RectTransform _rectTr;
      /// <summary>
      /// Lazily cached; SetOpen measures the component's bounds with it, and new pool items are
      /// parented to it.
      /// </summary>
      private RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

      private Wellbore _wellbore;

      /// <summary>
      /// Buttons currently taken from _itemPool and shown; Redraw and ClearContent return all of
      /// them to the pool before anything is rebuilt.
      /// </summary>
      private readonly List<WelltopItemButton> _activeItemButtons = new List<WelltopItemButton>();

      [SerializeField] private WelltopItemButton _welltopItemButtonPrefab;

      /// <summary>
      /// Stays null until InitBase runs, and BaseInited tests exactly that.
      /// </summary>
      private Pool<WelltopItemButton> _itemPool;

      [SerializeField] private SearchableDropdown _sourceDropdown;
      [SerializeField] private Button _openButton;
      [SerializeField] private Image _bg;
      [SerializeField] private TMP_Text _welltopLabel;
      [SerializeField] private Image _welltopColor;
      [SerializeField] private Image _dropdownArrow;
      [SerializeField] private Button _clearSelectionButton;
      [SerializeField] private Image _clearSelectionButtonIcon;
      [SerializeField] private TMP_Text _clearSelectionButtonText;

      [Space]
      [SerializeField] private RectTransform _layoutsContainer;
      [SerializeField] private RectTransform _dropdownContent;

      [Space]
      [SerializeField] private TMP_Text[] _labels;
      [SerializeField] private ScrollRect[] _layoutScrollRects;
      /// <summary>
      /// Parallel to _layoutScrollRects by index; only the watcher of the height-controlling column
      /// is given a callback.
      /// </summary>
      private RectTransformDimensionChangeWatcher[] _layoutSizeWatchers;

      [Space]
      [SerializeField] private Image _border;

      [Header("Sprites")]
      [SerializeField] private Sprite _topInputShape;
      [SerializeField] private Sprite _bottomInputShape;

      [Space]
      public string NoWelltopsInFilterMessage = "No zones inside log range";
      /// <summary>
      /// Index of the category column with the most welltops; only this column's layout group and
      /// size fitter are enabled, and its height is copied to every other column.
      /// </summary>
      private int _heightControllingIndex;
      private const float ItemMinHeight = 16f;

      public PlotSource SelectedSource { get; private set; }
      public IWelltop SelectedWelltop { get; private set; }
      public bool AnySelected => SelectedWelltop != null;

      private PlotSource[] _welltopSources;
      /// <summary>
      /// Welltops of the selected source keyed by category name, kept so a new depth filter can
      /// redraw without refetching; the dictionary's enumeration order is the column order used by
      /// Init and Redraw.
      /// </summary>
      private Dictionary<string, IEnumerable<IWelltop>> _unfilteredWelltops;
      private string _noSelectionText;

      public Action<PlotSource, IWelltop> OnSourcesValueChanged;
      public Action<IWelltop> OnValueChanged;

      private FloatRange? _filterDepthRange;
      /// <summary>
      /// Both a null range and FloatRange.Zero mean no filtering, so every welltop then matches.
      /// </summary>
      private bool HasDepthFilter => _filterDepthRange != null && !_filterDepthRange.Equals(FloatRange.Zero);

      /// <summary>
      /// Scratch list that GetDistinctWelltopSources fills and returns as its result, so it must be
      /// cleared before each call.
      /// </summary>
      private readonly List<PlotSource> _sourcesCache = new List<PlotSource>();

      private WelltopItemButton _previousClicked;

      private bool BaseInited => _itemPool != null;

      private void InitBase()
      {
         if (BaseInited)
            return;

         // Items are created under this component and base-initialised; on release they are hidden
         // and cleared, which nulls their OnClicked so closures from a previous Redraw can't fire.
         _itemPool = new Pool<WelltopItemButton>(() => Instantiate(_welltopItemButtonPrefab, RectTr).BaseInit(),
            i => { },
            i =>
            {
               i.gameObject.SetActive(false);
               i.Clear();
            });

         _layoutSizeWatchers = new RectTransformDimensionChangeWatcher[_layoutScrollRects.Length];
         for (int i = 0; i < _layoutScrollRects.Length; ++i)
         {
            // Adds a dimension watcher to each column content if it has none; SetFilterDepthRange
            // decides which watcher reacts.
            _layoutSizeWatchers[i] = _layoutScrollRects[i].content.EnsureComponent<RectTransformDimensionChangeWatcher>();
         }

         _openButton.onClick.AddListener(ToggleOpen);
         _clearSelectionButton.onClick.AddListener(ClearSelection);

         // Starts closed, so the panel is hidden and click-outside handling is deactivated.
         Close();

         SetTheme(ApplicationSettings.Theme.UiStyle);
      }

      public void SetTheme(IUiStyle style, DropdownStyle type = DropdownStyle.Regular)
      {
         _sourceDropdown.SetTheme(style);
         ComponentStyling.StyleSelectable(_openButton, style, type);

         // Restyling the clear button would reset its alpha, so the current value (0.5 with no
         // selection, 1 with one) is saved and restored on text and icon.
         float prevAlpha = _clearSelectionButtonText.color.a;
         ComponentStyling.StyleSelectable(_clearSelectionButton, style);
         ComponentStyling.SetSelectableColors(_clearSelectionButton, SelectableStyle.Dark);
         _clearSelectionButtonText.SetAlpha(prevAlpha);
         _clearSelectionButtonIcon.SetAlpha(prevAlpha);

         _bg.color = style.UiDark;

         foreach (ScrollRect scrollRect in _layoutScrollRects)
         {
            ComponentStyling.StyleScrollRect(scrollRect, style, false);
         }

         foreach (TMP_Text label in _labels)
         {
            ComponentStyling.StyleText(label);
         }

         foreach (WelltopItemButton itemButton in _activeItemButtons)
         {
            itemButton.SetTheme(style);
         }

         // Child 0 of the source dropdown must carry an Image; the top and bottom shapes make the
         // dropdown and the open button read as one stacked input.
         _sourceDropdown.transform.GetChild(0).GetComponent<Image>().sprite = _topInputShape;
         _openButton.GetComponent<Image>().sprite = _bottomInputShape;
         
         _border.color = style.IconColor.Alpha(0.5f);
      }
      
      public void InitWithSourceSelection(Wellbore wellbore, PlotSource[] welltopSources)
      {
         // With no sources the control is faded, its buttons are released and the theme is
         // re-applied, while _wellbore keeps its previous value.
         bool noWelltopSources = !welltopSources.HasContent();
         SetInteractable(!noWelltopSources);
         if (noWelltopSources)
         {
            Debug.LogError($"Wellbore {wellbore} doesn't have any welltop sources");
            ClearContent();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return;
         }

         _wellbore = wellbore;
         
         _sourcesCache.Clear();
         // Keeps the first source for each parent item type, so two sources whose ItemType shares
         // a parent give one entry; ToArray copies the shared cache before the next lines clear
         // and refill it.
         _welltopSources = GetDistinctWelltopSources(welltopSources).ToArray();

         _sourcesCache.Clear();
         _sourceDropdown.ClearEvents();
         // The options come from the same distinct list in the same order as _welltopSources, so
         // the dropdown's ValueIndex indexes that array directly; index 0 is preselected.
         _sourceDropdown.SetOptions(PlotSource.FormatWelltopSources(GetDistinctWelltopSources(welltopSources), true), 0);
         if (_welltopSources.HasContent())
         {
            // Forced so the welltops load even when the first source equals the one selected for
            // an earlier wellbore.
            SetSourceForced(_welltopSources[_sourceDropdown.ValueIndex]);
         }

         // The lambda ignores its index argument and reads ValueIndex; SetSource skips the reload
         // when the source hasn't changed.
         _sourceDropdown.OnValueChanged += index =>
         {
            SetSource(_welltopSources[_sourceDropdown.ValueIndex]);
         };
      }
      
      private IEnumerable<PlotSource> GetDistinctWelltopSources(IEnumerable<PlotSource> welltopSources)
      {
         foreach (PlotSource welltopSource in welltopSources)
         {
            var type = welltopSource.ItemType.GetParentType();
            if (!_sourcesCache.Any(s => s.ItemType.GetParentType().Equals(type)))
            {
               _sourcesCache.Add(welltopSource);
            }
         }

         // Returns the shared cache itself, not a copy.
         return _sourcesCache;
      }

      public void SetSource(PlotSource welltopSource)
      {
         // An unchanged source keeps the current buttons and selection untouched.
         if (welltopSource.Equals(SelectedSource))
            return;

         SetSourceForced(welltopSource);
      }

      public void SetSourceForced(PlotSource welltopSource)
      {
         SelectedSource = welltopSource;

         // Depends on _wellbore having been set by InitWithSourceSelection.
         Init(_wellbore.WellMetadataCollection.GetSortedWelltopsBySource(welltopSource));
      }

      private void Init(Dictionary<string, IEnumerable<IWelltop>> welltopsByCategories)
      {
         // Ensures the pool and watchers exist before the first content load.
         InitBase();
         ClearContent();

         // Resets label and colour swatch to the no-selection state; Redraw later re-selects any
         // welltop that was selected before.
         _noSelectionText = "All welltops";
         _clearSelectionButtonText.text = $"Set {_noSelectionText.ToLower()}";
         _welltopLabel.text = _noSelectionText;
         _welltopColor.color = Color.clear;
         
         // Only as many labels and columns as there are categories are spread horizontally with a
         // 2-unit gap; with 2 categories and 4 columns, the first two share the width and the rest
         // are hidden below.
         UiSetupProvider.SetSimpleHorizontalLayout(2f, _labels.Select(l => l.rectTransform).Take(welltopsByCategories.Count).ToArray());
         UiSetupProvider.SetSimpleHorizontalLayout(2f, _layoutScrollRects.Take(welltopsByCategories.Count).Select(s => s.RectTr()).ToArray());
         for (int i = 0; i < _layoutScrollRects.Length; ++i)
         {
            bool hasContent = i < welltopsByCategories.Count;

            ScrollRect scrollRect = _layoutScrollRects[i];
            RectTransform content = scrollRect.content;

            _labels[i].gameObject.SetActive(hasContent);
            scrollRect.gameObject.SetActive(hasContent);

            // Layout components start disabled on every column, including a previous controller;
            // SetFilterDepthRange re-enables them on the new height-controlling column only.
            content.GetComponent<VerticalLayoutGroup>().enabled = false;
            content.GetComponent<ContentSizeFitter>().enabled = false;

            if (hasContent)
            {
               // Column i gets the i-th key, the same order Redraw uses when filling columns.
               _labels[i].text = welltopsByCategories.Keys.ToArray()[i];
            }
         }

         _unfilteredWelltops = welltopsByCategories;
         // Re-applies the current filter, which also picks the tallest column and redraws the
         // buttons.
         SetFilterDepthRange(_filterDepthRange);
      }
      
      private void ClearSelection()
      {
         OnItemClicked(null);
      }

      private void OnItemClicked(WelltopItemButton item)
      {
         // A null item clears the selection; the clear button is then disabled and dimmed to half
         // alpha.
         bool setSelected = item != null;

         _clearSelectionButton.interactable = setSelected;
         _clearSelectionButtonText.SetAlpha(setSelected ? 1f : 0.5f);
         _clearSelectionButtonIcon.SetAlpha(_clearSelectionButtonText.color.a);
         
         // Only one button is bold at a time: the previous one is unmarked before the new one is
         // marked.
         _previousClicked?.SetSelectedIndicator(false);
         item?.SetSelectedIndicator(true);
         _previousClicked = item;

         _welltopLabel.text = setSelected ? item.WelltopName : _noSelectionText;
         _welltopColor.color = setSelected ? item.WelltopColor : Color.clear;
         
         // Left margin is 12 while a welltop is shown and 8 otherwise.
         _welltopLabel.margin = new Vector4(setSelected ? 12 : 8, 0, 0, 0);

         SelectedWelltop = item?.Welltop;
         // Fires even when the same state is re-applied, for example on every Redraw through
         // SetWelltop or SetNoWelltopSelected.
         OnValueChanged?.Invoke(SelectedWelltop);
      }

      #region Open/Close
      private bool _isOpen;
      private Tween _openTween;

      private void ToggleOpen()
      {
         SetOpen(!_isOpen);
      }

      private void Close()
      {
         SetOpen(false);
      }

      private void SetOpen(bool open)
      {
         _isOpen = open;
         _dropdownArrow.rectTransform.RotateArrowIcon(open, 0f);

         // Target sizeDelta for the tween: 80 by 260 when opening, 0 by 0 when closing.
         float width = open ? 80 : 0;
         float height = open ? 260 : 0;
         
         // Activated before the tween so the growth is visible; deactivation waits for the shrink
         // to finish in OnComplete.
         if (open)
         {
            _dropdownContent.gameObject.SetActive(true);
         }

         // Killing the running tween stops an earlier close's OnComplete from hiding a panel that
         // has since been reopened.
         _openTween?.Kill();
         _openTween = _dropdownContent.DOSizeDelta(new Vector2(width, height), 0.2f).OnComplete(() =>
         {
            if (!open)
            {
               _dropdownContent.gameObject.SetActive(false);
            }
         });

         if (open)
         {
            var bgRect = RectTr.GetRectBounds();
            // If the component's bottom bound is below 260, the panel opens upward: pivot at its
            // bottom, anchored to the top edge. For example, Bottom 100 opens above, Bottom 400
            // opens below.
            bool belowLower = bgRect.Bottom < height;
            _dropdownContent.pivot = new Vector2(0.5f, belowLower ? 0 : 1);
            _dropdownContent.anchorMin = new Vector2(0, belowLower ? 1 : 0);
            _dropdownContent.anchorMax = new Vector2(1, belowLower ? 1 : 0);
            _dropdownContent.anchoredPosition = Vector2.zero;

            // Registers Close as the click-outside handler, passing the panel and the open
            // button's rect.
            InputHandler.Instance.SetClickOutside(Close, _dropdownContent, _openButton.RectTr());
         }
         else 
         {
            InputHandler.Instance.DeactivateClickOutside(_dropdownContent, false);
         }
      }
      #endregion

      public void SetFilterDepthRange(FloatRange? depthRange)
      {
         _filterDepthRange = depthRange;

         // Picks the first category with the strictly largest unfiltered count; ties keep the
         // earlier one, so counts 3, 5, 5 give index 1.
         int maxLength = 0;
         _heightControllingIndex = 0;
         if (_unfilteredWelltops != null)
         {
            int i = 0;
            foreach ((string _, IEnumerable<IWelltop> welltops) in _unfilteredWelltops)
            {
               int length = welltops.Count();
               if (length > maxLength)
               {
                  maxLength = length;
                  _heightControllingIndex = i;
               }

               i++;
            }
         }

         if (_layoutSizeWatchers != null)
         {
            for (int i = 0; i < _layoutSizeWatchers.Length; ++i)
            {
               if (i == _heightControllingIndex)
               {
                  // Only the controlling column's size changes trigger DirtyLayouts; the others
                  // are cleared so a former controller's watcher stops calling it.
                  _layoutSizeWatchers[i].OnDimensionsChanged = DirtyLayouts;
               }
               else
               {
                  _layoutSizeWatchers[i].OnDimensionsChanged = null;
               }
            }
         }

         // Top anchors make the fitted content grow downward from the top of its scroll view.
         RectTransform heightController = _layoutScrollRects[_heightControllingIndex].content;
         heightController.GetComponent<VerticalLayoutGroup>().enabled = true;
         heightController.GetComponent<ContentSizeFitter>().enabled = true;

         heightController.anchorMin = new Vector2(heightController.anchorMin.x, 1f);
         heightController.anchorMax = new Vector2(heightController.anchorMax.x, 1f);

         Redraw();
      }

      private void Redraw()
      {
         // All buttons are released even when nothing will be shown afterwards.
         _activeItemButtons.ReturnToPoolAndClear(_itemPool);

         if (_unfilteredWelltops == null)
            return;

         // Captured before rebuilding, since the old buttons are gone; re-selected by reference
         // afterwards.
         IWelltop previouslySelectedWelltop = SelectedWelltop;
         int displayCount = 0;
         int layoutIndex = 0;
         foreach ((string _, IEnumerable<IWelltop> welltops) in _unfilteredWelltops)
         {
            // Avoids enumerating twice when the sequence already is an array.
            var welltopsArray = welltops as IWelltop[] ?? welltops.ToArray();

            RectTransform content = _layoutScrollRects[layoutIndex].content;
            _rectTrCache.Clear();
            foreach (IWelltop welltop in welltopsArray)
            {
               WelltopItemButton btn = _itemPool.Get();
               _activeItemButtons.Add(btn);
               // The handler captures this btn; pool release nulls OnClicked, so += doesn't pile
               // up handlers across redraws.
               btn.OnClicked += () => OnItemClicked(btn);
               btn.transform.SetParent(content);
               btn.transform.SetAsLastSibling();
               btn.Init(welltop);

               // Welltops outside the depth filter stay listed but with half-alpha text.
               btn.SetUselessIndicator(!MatchesDepthFilter(welltop));

               if (layoutIndex == _heightControllingIndex)
               {
                  // In the controlling column each button is top-aligned at the 16-unit minimum
                  // height and the enabled VerticalLayoutGroup stacks them; other columns collect
                  // their rects for a manual stack.
                  btn.RectTr.ApplyAnchoredAlignment(Alignment.Top);
                  btn.RectTr.SetDeltaHeight(ItemMinHeight);
                  displayCount++;
               }
               else
               {
                  _rectTrCache.Add(btn.RectTr);
               }

               btn.gameObject.SetActive(true);
            }

            if (layoutIndex != _heightControllingIndex)
            {
               // Other columns are stacked manually with 2-unit spacing, since their layout
               // components are disabled.
               UiSetupProvider.SetSimpleVerticalLayout(_rectTrCache, 2f);
            }

            layoutIndex++;
         }

         // Height comes from the controlling column's layout group and is applied to every column,
         // so all contents share it.
         float controllerHeight = _layoutScrollRects[_heightControllingIndex].content.GetComponent<VerticalLayoutGroup>().CalculateHeight();
         
         for (int i = 0; i < _layoutScrollRects.Length; ++i)
         {
            _layoutScrollRects[i].content.SetDeltaHeight(controllerHeight);
         }

         // Re-selects by reference: if the welltop isn't among the new buttons, FirstOrDefault
         // gives null and the selection clears. SetSource with the unchanged source returns early,
         // so this doesn't reload.
         if (previouslySelectedWelltop != null)
         {
            SetWelltop(SelectedSource, previouslySelectedWelltop);
         }
         else
         {
            SetNoWelltopSelected();
         }

         // Queues a rebuild of the controlling column so its size fitter updates.
         LayoutRebuilder.MarkLayoutForRebuild(_layoutScrollRects[_heightControllingIndex].content);
      }

      /// <summary>
      /// Static and shared by all instances; it is only filled and read within one pass of Redraw's
      /// loop.
      /// </summary>
      private readonly static List<RectTransform> _rectTrCache = new List<RectTransform>();

      private bool MatchesDepthFilter(IWelltop welltop)
      {
         if (!HasDepthFilter)
            return true;

         // Overlap, not containment: a welltop only partly inside the range still matches.
         return _filterDepthRange.Value.Overlaps(welltop.DepthRange);
      }

      private void DirtyLayouts()
      {
         // Defers FitLayouts to the next frame, keyed by this object's instance id.
         InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(), FitLayouts);
      }

      private void FitLayouts()
      {
         _layoutScrollRects[_heightControllingIndex].content.Height();

         for (int i = 0; i < _layoutScrollRects.Length; ++i)
         {
            if (i == _heightControllingIndex)
               continue;

            // Re-stacks only the active children of the other columns with 2-unit spacing,
            // skipping hidden pooled buttons.
            UiSetupProvider.SetSimpleVerticalLayout(_layoutScrollRects[i].content.Children()
               .Where(c => c.gameObject.activeSelf)
               .Select(c => c.RectTr())
               .ToList(), 2f);
         }
      }

      public void TrySetWelltop(PlotSource source, string welltopName)
      {
         SetSource(source);
         // Matches by full name; the first match across all columns wins, and no match clears the
         // selection.
         WelltopItemButton btn = _activeItemButtons.FirstOrDefault(b => b.WelltopName == welltopName);
         OnItemClicked(btn);
      }

      public void SetWelltop(PlotSource source, IWelltop welltop)
      {
         SetSource(source);
         // Compares welltops by reference.
         WelltopItemButton btn = _activeItemButtons.FirstOrDefault(b => b.Welltop == welltop);
         OnItemClicked(btn);
      }

      public void SetNoWelltopSelected()
      {
         OnItemClicked(null);
      }

      public void SetInteractable(bool interactable)
      {
         // Adds a FadeableElement if missing; a non-interactable control is drawn at 0.5 alpha and
         // its panel is closed.
         FadeableElement fadeable = gameObject.EnsureComponent<FadeableElement>();
         fadeable.HiddenAlpha = 0.5f;
         fadeable.SetVisible(interactable);
         if (!interactable)
         {
            Close();
         }
      }

      private void ClearContent()
      {
         // Releases the buttons and gives the clear button its disabled look; the label and
         // SelectedWelltop are left as they are.
         _activeItemButtons.ReturnToPoolAndClear(_itemPool);

         _clearSelectionButton.interactable = false;
         _clearSelectionButtonText.SetAlpha(0.5f);
         _clearSelectionButtonIcon.SetAlpha(_clearSelectionButtonText.color.a);
      }
   }
}
