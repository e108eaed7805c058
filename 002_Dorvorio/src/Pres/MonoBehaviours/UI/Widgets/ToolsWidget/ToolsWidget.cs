/*
 * Builds and runs the tool palette widget, whose buttons and expandable groups switch the active
 * map tool through ToolsManager. InitWidget must run first: it wires every button and group
 * action, builds the map from ToolType to button, and subscribes to the tool, tag, alignment,
 * stick and edit-mode events. When a new tool becomes ready, every mapped button is recoloured so
 * that only the active one looks selected. Sticking to an edge changes the grid orientation, and
 * the tag submenu and group popouts are rebuilt or re-anchored to open away from that edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Input.Tools;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Dorvorio.Startup.ApplicationSettings;
using Layout = Dorvorio.Models.ApplicationSettings.Layout;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget
{
    public class ToolsWidget : UiWidget
    {
        /// <summary>
        /// Looked up on every read: the taskbar menu button found by the string nameof(Widgets)
        /// yields, which is "Widgets".
        /// </summary>
        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton(nameof(Widgets));
        
        /// <summary>
        /// Null until InitWidget fills it, which is why SetButtonActive only recolours once
        /// _isInited is set.
        /// </summary>
        private Dictionary<ToolType, Button> _toolButtons;
        /// <summary>
        /// Written only through SetButtonActive; RefreshActiveButtonColors compares each button's
        /// key against it.
        /// </summary>
        private ToolType _activeTool;
        
        [Space] [SerializeField] private Button _idleButton;
        
        [SerializeField] private ToolsWidgetGroup _selectionGroup;
        [SerializeField] private Button _tagButton;
        [SerializeField] private ToolsWidgetGroup _drawGroup;
        [SerializeField] private ToolsWidgetGroup _rulersGroup;
        [SerializeField] private Button _eraserButton;
        [SerializeField] private Button _commentButton;
        [SerializeField] private ToolsWidgetGroup _screenshotGroup;


        [Header("Icons")] [SerializeField] private Sprite _boxSelectionSprite;
        [SerializeField] private Sprite _lassoSelectionSprite;
        [SerializeField] private Sprite _radiusSelectionSprite;
        
        [Space(2f)]
        
        [SerializeField] private Sprite _dragDrawSprite;
        [SerializeField] private Sprite _clickDrawSprite;
        
        [Space(2f)]
        
        [SerializeField] private Sprite _rulerSprite;
        [SerializeField] private Sprite _radiusRulerSprite;
        [SerializeField] private Sprite _autoRadiusRulerSprite;
        
        [Space(2f)]
        
        [SerializeField] private Sprite _cameraSprite;
        [SerializeField] private Sprite _editSprite;
        
        
        [Space]
        
        [SerializeField] private EventTrigger _dataTypeSelectionTrigger = null!;
        [SerializeField] private Image _dataTypeSelectionTriggerIcon = null!;

        private IncludeDataTypesPopup _selectionDatatypesPopup = null!;
        
        
        /// <summary>
        /// Kept so SetVisualAlignments can later change the side the tag tooltip opens on.
        /// </summary>
        private TooltipState _tagsTooltipState = null!;

        /// <summary>
        /// Calls GetComponent on every access, so each constraint or padding assignment in
        /// SetLayout repeats the lookup.
        /// </summary>
        private GridLayoutGroup List => GetComponent<GridLayoutGroup>();

        /// <summary>
        /// A new array on each read, holding the four expandable groups but not the tag, eraser or
        /// comment buttons.
        /// </summary>
        private ToolsWidgetGroup[] _groups =>
        [
            _selectionGroup,
            _drawGroup,
            _rulersGroup,
            _screenshotGroup
        ];

        protected override UiWidget InitWidget()
        {
            Controller.transform.SetAsFirstSibling();
            ToolsManager tools = ToolsManager.Instance;

            _idleButton.onClick.AddListener(tools.CancelTool);
            _tagButton.onClick.AddListener(() => tools.ActivateTool(new TagTool()));
            
            // These are static, so all groups share one owning widget and one expand callback, and
            // the last widget to initialise wins.
            ToolsWidgetGroup.Widget = this;
            ToolsWidgetGroup.OnSetVisible = OnGroupExpanded;

            _selectionDatatypesPopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                .GetPopup<IncludeDataTypesPopup>();
            
            // AssignIncludeDataTypesPopup runs when this trigger opens the popup, pointing the
            // popup's result at the selection filter.
            _selectionDatatypesPopup.AddTrigger(_dataTypeSelectionTrigger, AssignIncludeDataTypesPopup);
            _selectionDatatypesPopup.HasDataTypes.OnChanged += SetHasDataTypes;
            
            _selectionGroup.Init(
            [
                new LabeledAction("Box selection", _boxSelectionSprite, () => tools.ActivateTool(new BoxSelectionTool())),
                new LabeledAction("Radius selection", _radiusSelectionSprite, () => tools.ActivateTool(new RadiusSelectionTool())),
                new LabeledAction("Lasso selection", _lassoSelectionSprite, () => tools.ActivateTool(new LassoSelectionTool()))
            ], _selectionDatatypesPopup);
            
            _drawGroup.Init(
            [
                new LabeledAction("Drag draw", _dragDrawSprite, () => tools.ActivateTool(new DragDrawTool())),
                new LabeledAction("Click draw", _clickDrawSprite, () => tools.ActivateTool(new ClickDrawTool()))
            ]);
            
            _rulersGroup.Init(
            [
                new LabeledAction("Ruler", _rulerSprite, () => tools.ActivateTool(new RulerTool())),
                new LabeledAction("Radius ruler", _radiusRulerSprite, () => tools.ActivateTool(new RadiusRulerTool())),
            ]);

            _screenshotGroup.Init(
            [
                new LabeledAction("Take screenshot", _cameraSprite, () => UiManager.Instance.TakeScreenshot()),
                new LabeledAction("Screenshot settings", _editSprite, () => PreferencesModal.OpenAtTab(Tab.Screenshots))
            ]);
            
            // Group indices follow the order of the actions passed to each Init call above, so
            // reordering those lists changes which button lights up for a tool type.
            _toolButtons = new Dictionary<ToolType, Button>
            {
                { ToolType.Idle, _idleButton },
                { ToolType.SelectBox, _selectionGroup.Buttons[0] },
                { ToolType.SelectRadius, _selectionGroup.Buttons[1] },
                { ToolType.Tag, _tagButton },
                { ToolType.DragDraw, _drawGroup.Buttons[0] },
                { ToolType.ClickDraw, _drawGroup.Buttons[1] },
                { ToolType.Ruler, _rulersGroup.Buttons[0] },
                { ToolType.Radius, _rulersGroup.Buttons[1] },
                { ToolType.Eraser, _eraserButton },
                { ToolType.Comment, _commentButton }
            };

            // Moves the data-type trigger to the end of the layout so it follows the group
            // buttons.
            _dataTypeSelectionTrigger.transform.SetAsLastSibling();
            
            RectTransform tagButtonRectTr = _tagButton.RectTr();
            _tagsTooltipState = TooltipState.PointToRectTransform("Tags", tagButtonRectTr);
            tagButtonRectTr.SetTooltip(_tagsTooltipState);
            
            // Hover goes through the one-argument overload, so entering or leaving fades the
            // submenu over 0.2 s.
            _tagButton.gameObject.AddComponent<EventTrigger>().SetHoverEvents(ShowTagSubMenu);
            
            // Child 0 of the tag button holds its icon, while child 1 is the submenu holder used
            // by ShowTagSubMenu.
            TagsManager.Instance.OnActiveTagChange += tag =>
                tagButtonRectTr.GetChild(0).GetComponent<Image>().sprite = tag.GetSpriteFromId();
            
            // Starts hidden, with a zero-length fade so nothing animates on startup.
            ShowTagSubMenu(false, false);

            VisualAlignment.OnChanged += SetVisualAlignments;
            // Applies the current value once, since the subscription above only reacts to later
            // changes.
            SetVisualAlignments(VisualAlignment.Value);

            OnStick += SetLayout;
            // Passing None leads to an early return in SetLayout, so unsticking keeps the last
            // grid constraint and padding.
            OnUnstick += () => SetLayout(CornerAlignment.None);
            
            OnOpenUpdated += (open) =>
            {
                if (open)
                {
                    // Deferred one frame through InputHandler, then sticking and alignment are
                    // recomputed for the newly opened widget.
                    InputHandler.Instance.CallNextFrame(() =>
                    {
                        AutoStick();
                        RefreshVisualAlignments();
                    });
                }
                else
                {
                    // Closing the widget also ends whatever tool is active.
                    tools.CancelTool();
                }
            };
            
            tools.OnNewToolReady += SetActiveToolIndicator;
            tools.IsInEditMode.OnChanged += OnEditModeActiveChanged;

            SetTheme2(Dorvorio.Startup.ApplicationSettings.Theme.UiStyle);

            OnDestroying += () =>
            {
                // A Unity object test, false once the manager has been destroyed, so the
                // unsubscribe is skipped during teardown.
                if (tools)
                {
                    tools.OnNewToolReady -= SetActiveToolIndicator;
                }
            };
            
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            MatchAlignmentBg.color = style.UiDark;
            RefreshActiveButtonColors();

            foreach (var group in _groups)
            {
                group.SetTheme(style);
            }

            _tagButton.transform.GetChild(1).GetComponent<Image>().color = style.UiDark;

            // Reuses the stored alpha so a theme change keeps the trigger dimmed while no data
            // types are available.
            _dataTypeSelectionTriggerIcon.color = style.IconColor.Alpha(_hasDataTypesButtonAlpha);
        }

        private void SetLayout(CornerAlignment alignment)
        {
            // Corner sticking leaves the grid as it is; only the four edges change it.
            if (alignment.IsCorner()) return;
            
            // RectOffset takes left, right, top, bottom: a horizontal strip gets 10 on the sides
            // and 1 above and below, and a vertical strip the reverse.
            RectOffset height = new RectOffset(10, 10, 1, 1);
            RectOffset width = new RectOffset(1, 1, 10, 10);

            switch (alignment.GetAlignment())
            {
                case Alignment.None:
                    return;
                case Alignment.Top:
                    List.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    List.padding = height;
                    break;
                case Alignment.Bottom:
                    List.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    List.padding = height;
                    break;
                case Alignment.Left:
                    List.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    List.padding = width;
                    break;
                case Alignment.Right:
                    List.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    List.padding = width;
                    break;
            }

            // The stick is applied at frame end, after the constraint and padding above have been
            // set.
            StickToOnFrameEnd(alignment, true);
        }

        /// <summary>
        /// Keeps at most one group expanded: every other group and the data-type popup are hidden
        /// when one opens.
        /// </summary>
        private void OnGroupExpanded(ToolsWidgetGroup group)
        {
            foreach (var other in _groups)
            {
                if (other == group) continue;
                other.Hide();
            }

            _selectionDatatypesPopup.Hide();
        }

        private void HideAllGroups()
        {
            foreach (var other in _groups)
            {
                other.Hide();
            }
        }

        private void SetActiveToolIndicator(DorvorioTool tool)
        {
            SetButtonActive(tool.Type);
        }

        /// <summary>
        /// With no argument, Idle becomes the active indicator.
        /// </summary>
        public void SetButtonActive(ToolType toolType = ToolType.Idle)
        {
            _activeTool = toolType;
            if (_isInited) RefreshActiveButtonColors();
        }

        private void RefreshActiveButtonColors()
        {
            foreach (Button button in _toolButtons.Values)
            {
                // A reverse lookup from button to key. Each button appears once in the map, so its
                // own key is found. For example, with Ruler active, only _rulersGroup.Buttons[0]
                // is styled Active and the other nine Inactive.
                bool active = _toolButtons.Where(pair => pair.Value == button).Select(pair => pair.Key).FirstOrDefault() == _activeTool;
                button.SetSelectableColors(active ? SelectableStyle.Active : SelectableStyle.Inactive);
            }
        }

        public override Layout.WidgetPrefs GetDefaultPrefs() => new(true, false, new Vector2(0, 0.5f));


        private void ShowTagSubMenu(bool show)
        {
            ShowTagSubMenu(show, true);
        }
        
        /// <summary>
        /// Both showing and hiding rebuild the tag buttons from the current tag list, so tags added
        /// or removed since the last hover appear.
        /// </summary>
        private void ShowTagSubMenu(bool show, bool tween)
        {
            HideAllGroups();
            
            RectTransform holder = _tagButton.transform.GetChild(1).RectTr();
            CanvasGroup canvasGroup = holder.GetComponent<CanvasGroup>();
            // blocksRaycasts changes at once while the fade takes 0.2 s, so a fading-out menu
            // already ignores clicks.
            canvasGroup.DOFade(show ? 1 : 0f, tween ? .2f : 0f);
            canvasGroup.blocksRaycasts = show;

            GridLayoutGroup gridLayoutGroup = holder.GetComponent<GridLayoutGroup>();
            MapObjectTag[] tags = TagsManager.Instance.Tags.ToArray();
            // The grid side is ceil(sqrt(count)). For example, 5 tags give sqrt 2.24, so 3 rows or
            // columns depending on the constraint set below; 0 tags give 0.
            gridLayoutGroup.constraintCount = Mathf.CeilToInt(Mathf.Sqrt(tags.Length));

            foreach (Transform child in gridLayoutGroup.transform)
            {
                // Object.Destroy completes at the end of the frame, so the old buttons still exist
                // while the new ones are added.
                Destroy(child.gameObject);
            }

            foreach (MapObjectTag tag in tags)
            {
                Button button = UiSetupProvider.NewButtonObject("TagButton", gridLayoutGroup.RectTr(), tag.GetSpriteFromId());
                button.SetTintedSelectableColor(tag.Color);
                // The foreach variable is fresh on each pass, so each button activates its own tag
                // before starting the tag tool.
                button.onClick.AddListener(() =>
                {
                    TagsManager.Instance.SetActiveTag(tag);
                    ToolsManager.Instance.ActivateTool(new TagTool());
                });
            }
            
            // Anchor and pivot make the holder open away from the stuck edge. Top anchors at the
            // button's bottom-left with a top-left pivot, so it hangs downward. Bottom anchors at
            // the top-left with a bottom-left pivot, so it grows upward. Left grows rightward from
            // the top-right, and Right grows leftward from the top-left.
            switch (StickAlignment)
            {
                case CornerAlignment.Top:
                case CornerAlignment.TopLeft:
                case CornerAlignment.TopRight:
                    holder.SetAnchors(Vector2.zero);
                    holder.pivot = Vector2.up;
                    gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    break;
                case CornerAlignment.Bottom:
                case CornerAlignment.BottomLeft:
                case CornerAlignment.BottomRight:
                    holder.SetAnchors(Vector2.up);
                    holder.pivot = Vector2.zero;
                    gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    break;
                case CornerAlignment.Left:
                    holder.SetAnchors(Vector2.one);
                    holder.pivot = Vector2.up;
                    gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    break;
                case CornerAlignment.Right:
                    holder.SetAnchors(Vector2.up);
                    holder.pivot = Vector2.one;
                    gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    break;
                // Unstuck leaves whatever anchors, pivot and constraint the holder last had.
                case CornerAlignment.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The holder takes the widget's own background sprite so both look alike.
            Sprite matchToolButtonAlignmentBg = GetComponent<Image>().sprite;
            holder.anchoredPosition = Vector2.zero;
            gridLayoutGroup.GetComponent<Image>().sprite = matchToolButtonAlignmentBg;
        }

        private void RefreshVisualAlignments()
        {
            SetVisualAlignments(VisualAlignment);
        }
        
        private void SetVisualAlignments(CornerAlignment alignment)
        {
            Sprite matchToolButtonAlignmentBg = GetComponent<Image>().sprite;
            
            foreach (var group in _groups)
            {
                // Groups follow StickAlignment, while the tag tooltip below follows the alignment
                // argument.
                group.SetAlignment(StickAlignment.GetAlignment(), matchToolButtonAlignmentBg);
            }

            _tagsTooltipState.Alignment = GetTagTooltipAlignment(alignment);
            return;

            Alignment GetTagTooltipAlignment(CornerAlignment alignment1)
            {
                // None and Left open the tooltip to the left, Top and Bottom both use Top, and
                // Right uses Right.
                switch (alignment1.GetAlignment())
                {
                    case Alignment.None:
                    case Alignment.Left:
                        return Alignment.Left;
                    case Alignment.Top:
                    case Alignment.Bottom:
                        return Alignment.Top;
                    case Alignment.Right:
                        return Alignment.Right;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        
        private void OnEditModeActiveChanged(bool editActive)
        {
            // While edit mode is on, the widget is shown at half opacity and ignores input.
            CanvasGroup.blocksRaycasts = !editActive;
            CanvasGroup.interactable = !editActive;
            CanvasGroup.alpha = editActive ? .5f : 1f;
        }

        private void SetHasDataTypes(bool hasDataTypes)
        {
            // Stored so SetTheme2 can reapply the same dimming after a theme change.
            _hasDataTypesButtonAlpha = hasDataTypes ? 1f : .5f;
            
            // Without data types the trigger's image stops receiving raycasts, so hovering or
            // clicking it does nothing.
            _dataTypeSelectionTrigger.GetComponent<Image>().raycastTarget = hasDataTypes;
            _dataTypeSelectionTriggerIcon.SetAlpha(_hasDataTypesButtonAlpha);
        }

        private void AssignIncludeDataTypesPopup()
        {
            // Overwrites the popup's callback each time it is triggered, so included-type changes
            // go to the selection tool filter.
            _selectionDatatypesPopup.OnIncludedChanged = SelectionManager.Instance.SetSelectionToolFilter;
        }

        /// <summary>
        /// Starts fully opaque until SetHasDataTypes reports that no data types exist.
        /// </summary>
        private float _hasDataTypesButtonAlpha = 1f;
    }
}
