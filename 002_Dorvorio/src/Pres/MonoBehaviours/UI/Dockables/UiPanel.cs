/*
 * Runs a Unity UI panel that can float freely or sit docked: InitUiPanel builds its header,
 * content block, four invisible edge strips and a corner resize handle, then wires theme,
 * screen-resize and dock callbacks. InitUiPanel must run first, because most other methods use the
 * Header, shadow, border and handle objects it creates. Each frame, Update either drags a floating
 * grabbed panel or checks the edge hovers with ValidateResize and applies Resize while a resize is
 * active. Static fields hold the one focused panel, the one dragged panel, the one resizing panel,
 * the themed sprites that every panel uses and the cascade position for newly placed panels.
 * Opening, closing and minimizing switch visibility and raycasting, with DOTween animations for
 * fading out and for changing size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Dorvorio.Core.Utils.Alignment;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    [RequireComponent(typeof(Image), typeof(CanvasRenderer))]
    public abstract class UiPanel : UiBlock, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
    {

        /// <summary>
        /// Edge strips are made twice this thick, centred on their edge; the same value is applied
        /// as the background's raycast padding and as the margin in the hover test of
        /// ValidateResize.
        /// </summary>
        private readonly float ResizeEdgeOffset = 4f;

        /// <summary>
        /// One edge strip. IsHovered is set by the strip's own enter and exit events;
        /// MouseIntersecting is recomputed in ValidateResize and is the flag that Resize and
        /// UpdateCursor read.
        /// </summary>
        private class HoverArea
        {
            public readonly RectTransform RectTr;
            public bool MouseIntersecting { get; set; }
            public bool IsHovered { get; set; }
            public HoverArea(RectTransform rectTr) { RectTr = rectTr; }
        }

        /// <summary>
        /// Used as the header text during init, and copied into PanelName only while PanelName is
        /// still blank.
        /// </summary>
        protected abstract string InitialPanelName { get; }

        /// <summary>
        /// When non-null, opening restores the panel through TrySetIndividualDockSetting instead of
        /// cascade placement.
        /// </summary>
        public virtual IndividualLayoutSetting SavedIndividualOpenSetting => null;
        protected virtual void SaveMainPanelOpenSetting() { }
        protected virtual bool AllShaderChannels { get; }
        public virtual IMenuRow[] Options { get; protected set; } = null;

        /// <summary>
        /// When set, FadeClose hides the panel at once and points an indicator at this rect,
        /// instead of scaling and fading.
        /// </summary>
        protected virtual RectTransform ClosingTarget => null;

        /// <summary>
        /// After init, changes go through SetPanelName to the header text and the GameObject name.
        /// </summary>
        public readonly Watchable<string> PanelName = new Watchable<string>("");

        private Image _panelBorder;
        public virtual bool DestroyOnClose { get; } = true;
        private Image BackgroundImage => GetComponent<Image>();
        public UiPanelHeader Header { get; private set; }
        public RectTransform ContentBlock { get; private set; }

        /// <summary>
        /// True while the pointer is over at least one edge on which resizing is permitted;
        /// OnPointerDown starts a resize only when it holds.
        /// </summary>
        private readonly BoolWatchable _resizingValid = new BoolWatchable();

        /// <summary>
        /// IsDragged || IsResizing
        /// </summary>
        public bool IsEditing => IsDragged || IsResizing;
        /// <summary>
        /// Set in OnPointerDown and cleared in OnPointerUp. While it is set, ValidateResize returns
        /// at once on every panel, so the edge flags stay fixed for the whole resize.
        /// </summary>
        internal static bool AnyResizing => ResizingPanel != null;
        internal static UiPanel ResizingPanel;
        public bool IsResizing => ResizingPanel == this;
        /// <summary>
        /// The corner handle counts as hovering both the Bottom and the Right edge.
        /// </summary>
        private bool _resizeButtonHovered = false;
        private Dictionary<Alignment, HoverArea> _resizeAreas;
        /// <summary>
        /// Set true when a resize starts and false on pointer up; dragging does not touch it here.
        /// </summary>
        public BoolWatchable IsEditingWatchable { get; } = new BoolWatchable();

        public bool IsDragged => DraggedPanel == this;
        /// <summary>
        /// Changed through SetDraggedPanel, so the old panel gets OnDropped and the new one gets
        /// OnGrabbed.
        /// </summary>
        public static Watchable<UiPanel> DraggedPanel { get; } = new Watchable<UiPanel>(null);
        public bool ForceDockedVisuals { get; set; } = false;
        
        public Action OnMoved;
        public Action OnFocus, OnBlur;
        public Action OnClose, OnOpen;

        /// <summary>
        /// Keeps the panel hovered while the pointer is on the corner handle or on a strip, even
        /// where a strip lies outside the panel rect.
        /// </summary>
        protected override bool IsHoveredExtras =>
            _resizeButtonHovered ||
            _resizeAreas?.Values.HasAny(a => a.IsHovered) == true;

        /// <summary>
        /// Overwrites ResizeAllowed from the minimized state. Because SetFocused also checks
        /// ResizeAllowed, a minimized panel cannot be focused through SetFocused.
        /// </summary>
        private void RefreshResizeAllowed()
        {
            ResizeAllowed = !_isMinimized;
        }

        

        /// <summary>
        /// GrabAllowed is read by Grab, DockAllowed by OnGrabbed; SetFreeMovingVisuals sets
        /// DockAllowed back to true when resetInteractivity is true.
        /// </summary>
        public bool GrabAllowed = true;
        public bool ResizeAllowed = true;
        public bool DockAllowed = true;

        /// <summary>
        /// Written only by SetOpenProperties.
        /// </summary>
        public bool IsOpen { get; private set; } = true;

        private Image _cornerResizeTrigger;
        private Image _icon;
        private Color _iconColorIdle;
        private Color _iconColorFocued;
        private SoftShadow _shadow;

        public bool IsFocused => _focusedPanel == this;
        /// <summary>
        /// Offset from the mouse to the panel centre, measured in OnGrabbed. Drag uses it unless
        /// _undockedDrag is set; in that case the panel hangs below the cursor instead.
        /// </summary>
        private Vector3 _dragHeaderOffset;
        private bool _undockedDrag;

        /// <summary>
        /// The close animation lasts 0.2 seconds and shrinks the panel to 0.8 of its scale.
        /// </summary>
        private float _fadeCloseTime = 0.2f;
        private float _fadeCloseSize = 0.8f;
        /// <summary>
        /// The minimize or restore tween. It is killed before a new one starts, so two size tweens
        /// never run at once.
        /// </summary>
        private Tweener _animationTweener;

        
        /// <summary>
        /// Makes InitUiPanel run once; later calls return immediately.
        /// </summary>
        protected bool IsInitialized;

        private static UiPanel _focusedPanel;

        public Action OnUpdate;
        public Action OnLateUpdate;
        public Action<IUiStyle> OnSetTheme;

        /// <summary>
        /// Filled by SetTheme and read by SetFreeMovingVisuals. They are static, so the most recent
        /// SetTheme call sets the sprites and header colours for every panel.
        /// </summary>
        private static Sprite _freePanelFill, _freePanelBorder, _freePanelHeaderShape,
            _dockedPanelFill, _dockedPanelBorder, _dockedPanelHeaderShape;
        private static Color _freeHeaderBgColor, _dockedHeaderBgColor;

        public static Vector2 Padding => new Vector2(8, 8);

        /// <summary>
        /// Returns the panel unchanged; subclasses can override it.
        /// </summary>
        public virtual UiPanel InitPanel() => this;

        /// <summary>
        /// Builds the panel once. It registers the instance, creates the components and header,
        /// adds the resize strips and handle, sets the border, does the first placement, and
        /// subscribes to name, screen, taskbar, undock and theme events. It removes the handlers
        /// that need removing when the panel is destroyed.
        /// </summary>
        public void InitUiPanel(RectTransform content = null)
        {
            if (IsInitialized) return;
            _instances.Add(this);
            InitUiBlock();
            SetFreeMovingParent();
            OnDock += OnDocked;
            OnUndock += OnUndocked;
            InitializeComponents(content);
            // A name set before init is kept; only a blank one is replaced.
            if (PanelName.Value.IsNullOrWhitespace()) PanelName.Value = InitialPanelName;
            Header.ClosePanelButton.onClick.AddListener(FadeClose);
            Header.MinimizeToggle.onValueChanged.AddListener(SetPanelMinimized);
            // Gives a restore a size to use before any minimize has stored one.
            _preMinimizedSize = MinimumSize;
            // The strips sit under a stretched container, so their anchored positions follow the
            // panel's size.
            var resizeAreas =                  UiSetupProvider.NewRectTransformObject("ResizeAreas", RectTr).Stretch();
            var top =      UiSetupProvider.NewRectTransformObject("Top", resizeAreas);
            var bottom =   UiSetupProvider.NewRectTransformObject("Bottom", resizeAreas);
            var left =     UiSetupProvider.NewRectTransformObject("Left", resizeAreas);
            var right =    UiSetupProvider.NewRectTransformObject("Right", resizeAreas);
            _resizeAreas = new Dictionary<Alignment, HoverArea>()
            {
                {Top, new HoverArea(top)},
                {Bottom, new HoverArea(bottom)},
                {Left, new HoverArea(left)},
                {Right, new HoverArea(right)}
            };
            // A 30x30 handle, anchored bottom-right and pulled 10 units inward. Its raycast area
            // is padded by 4, and its press and release start and end a resize like the strips do.
            _cornerResizeTrigger = UiSetupProvider.NewRectTransformObject("ResizeTrigger", resizeAreas).gameObject.AddComponent<Image>();
            _cornerResizeTrigger.raycastPadding = Vector4.one * 4;
            _cornerResizeTrigger.gameObject.AddComponent<EventTrigger>()
                .SetHoverEvents(hovered =>
                {
                    _resizeButtonHovered = hovered;
                    ValidateResize();
                }).SetPointerEvents(()=>OnPointerDown(null), () => OnPointerUp(null));
            RefreshResizeButtonActive();
            var resizeTriggerRect = _cornerResizeTrigger.GetComponent<RectTransform>();
            // Placed last under the container, so it is drawn above the four edge strips.
            resizeTriggerRect.SetAsLastSibling();
            // Vector2.right is (1,0), which is the bottom-right corner in anchor space.
            resizeTriggerRect.SetAnchors(Vector2.right, false);
            resizeTriggerRect.ResetOffset();
            resizeTriggerRect.sizeDelta = Vector2.one * 30;
            resizeTriggerRect.anchoredPosition = new Vector3(-10, 10);

            // Makes one strip a raycast target with a clear Image, aligns it to its edge, and
            // wires hover to the strip's flag, to ValidateResize and to the panel's own enter and
            // exit. This way, hovering a strip also counts as hovering the panel.
            void Resizer(Alignment alignment)
            {
                var hoverArea = _resizeAreas[alignment];
                var areaObject = hoverArea.RectTr.gameObject;
                // EventTrigger gets pointer events only through a raycastable Graphic, so the
                // strip needs an Image even though it is invisible.
                areaObject.AddComponent<Image>().color = Color.clear;
                hoverArea.RectTr.ApplyAnchoredAlignment(alignment);
                var trigger = areaObject.AddComponent<EventTrigger>().SetHoverEvents(
                    () =>
                    {
                        hoverArea.IsHovered = true;
                        ValidateResize();
                        TryPointerEnter();
                    },
                    () =>
                    {
                        hoverArea.IsHovered = false;
                        ValidateResize();
                        TryPointerExit();
                    });
                trigger.SetPointerEvents(()=>OnPointerDown(null), () => OnPointerUp(null));
            }
            Resizer(Top);
            // Each strip is 8 units thick across its edge. Example: for a 300x200 panel whose rect
            // starts at (-150,-100), Top sits at local (0,100) and Right at (150,0).
            top.sizeDelta = Vector2.up * ResizeEdgeOffset * 2;
            top.localPosition = (Vector3) RectTr.rect.position + new Vector3(Width * .5f, Height);
            Resizer(Bottom);
            bottom.sizeDelta = Vector2.up * ResizeEdgeOffset * 2;
            bottom.localPosition = (Vector3) RectTr.rect.position + new Vector3(Width * .5f, 0);
            Resizer(Left);
            left.sizeDelta = Vector2.right * ResizeEdgeOffset * 2;
            left.localPosition = (Vector3) RectTr.rect.position + new Vector3(0, Height * .5f);
            Resizer(Right);
            right.sizeDelta = Vector2.right * ResizeEdgeOffset * 2;
            right.localPosition = (Vector3) RectTr.rect.position + new Vector3(Width, Height * .5f);
            
            // Hover changes re-run the edge checks; the handler is removed again in OnDestroying.
            IsHovered.OnValueChanged += ValidateResize;

            OnDestroying += () => IsHovered.OnValueChanged -= ValidateResize;

            // Sliced mode lets the themed fill and border sprites stretch to any panel size.
            BackgroundImage.type = Image.Type.Sliced;
            // The border covers the whole panel but is not a raycast target, so it does not take
            // clicks from the content.
            _panelBorder = UiSetupProvider.NewImageObject("Border", RectTr, default);
            _panelBorder.type = Image.Type.Sliced;
            _panelBorder.raycastTarget = false;
            _panelBorder.gameObject.AddComponent<RectMask2D>();
            _panelBorder.rectTransform.Stretch();

            // While a layout is being built, the first placement, focus and visuals are not
            // applied here.
            if (!AppManagers.UiManager.LayoutBuildingInProgress)
            {
                // A floating panel is clamped into the window, focused, given free visuals and
                // then placed at the next cascade position.
                if (!IsDocked)
                {
                    KeepPanelInsideWindow();
                    SetFocused();
                    OnUndocked();
                    SetAutoPositionAndSize();
                }
                if(IsDocked) OnDocked();
                
                SetFreeMovingVisuals(true);
            }


            // Subscribed after the initial name is set, so later renames update the header and the
            // object name.
            PanelName.OnChanged += SetPanelName;
            
            // Screen-size and taskbar-height changes re-clamp the panel; both handlers are removed
            // in OnDestroyCleanup.
            MainCanvas.OnScreenResize += KeepPanelInsideWindow;
            MainCanvas.MainTaskbar.TotalTaskbarHeight.OnValueChanged += KeepPanelInsideWindow;
            // Whenever the panel is undocked it moves to the next cascade position.
            OnUndock += SetAutoPositionAndSize;
            
            OnDestroying += OnDestroyCleanup;

            // Kept in a local function so the same delegate can be removed from
            // ApplicationSettings.OnSetTheme on destroy.
            void setThemeAction(ITheme theme) => SetTheme(theme.UiStyle);
            ApplicationSettings.OnSetTheme += setThemeAction;
            OnDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
            
            // Must come after the handle, border, header and shadow exist, because SetTheme writes
            // to all of them.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            IsInitialized = true;
        }

        /// <summary>
        /// Ensures the raycaster, the mask and the soft shadow exist. It then instantiates the
        /// header prefab, wires the header events, sets up the options popup when there are
        /// options, and attaches a content block.
        /// </summary>
        private void InitializeComponents(RectTransform content)
        {
            gameObject.EnsureComponent<GraphicRaycaster>();
            gameObject.EnsureComponent<RectMask2D>();

            BackgroundImage.raycastPadding = Vector4.one * ResizeEdgeOffset;

            _shadow = gameObject.EnsureComponent<SoftShadow>();   
            
            // Adds TexCoord1 to TexCoord3 to this object's Canvas when a subclass asks for all
            // shader channels.
            if (AllShaderChannels)
            {
                var canvas = gameObject.GetComponent<Canvas>();
                canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord1;
                canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord2;
                canvas.additionalShaderChannels |= AdditionalCanvasShaderChannels.TexCoord3;
            }
            //Header
            var options = Options.HasContent();
            Header = Instantiate(AppManagers.UiManager.Instance.UiContainer.UiPanelHeader, transform);
            Header.Init(InitialPanelName, options);
            // Clicking the header focuses the panel, grabbing makes it the dragged panel, and
            // dropping clears the shared dragged panel.
            Header.OnClicked += SetFocused;
            Header.OnGrabbed += Grab;
            Header.OnDropped += DropDraggedPanel;
            
            //Options
            if (options)
            {
                // Deferred until scene initialization has run, and skipped if the panel is being
                // destroyed by then. Each time the trigger fires, the popup is rebuilt from the
                // current Options.
                SceneInitBase.CallOnInitialized(() =>
                {
                    if (IsDestroying) return;
                    var optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
                    optionsPopup.AddTrigger(Header.OptionsButton.EnsureComponent<EventTrigger>(), () =>
                    {
                        optionsPopup.Init(Options, Bottom, 130);
                    });
                });
            }

            // With no content passed in, an empty "Content" object is created. A content object
            // that is passed in is reparented and its scale is reset.
            if (!content)
            {
                content = UiSetupProvider.NewRectTransformObject("Content", RectTr);
            }
            ContentBlock = content;
            ContentBlock.SetParent(RectTr);
            ContentBlock.localScale = Vector3.one;
            UiSetupProvider.SetHeaderAndContentLayout(25, Header.RectTransform, ContentBlock);
        }

        /// <summary>
        /// Applies the style's colours to this panel's images and icon, replaces the static sprite
        /// and colour set shared by all panels, and reapplies the visuals. Free visuals are used
        /// only when the panel is undocked and not inside a ComparePanel. Because
        /// resetInteractivity defaults to true, a theme change also resets ResizeAllowed and
        /// DockAllowed.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            _cornerResizeTrigger.sprite = style.UiIcons.WindowResize;
            _cornerResizeTrigger.color = style.IconColor;
            BackgroundImage.color = style.UiMedium;
            _panelBorder.GetComponent<Image>().color = style.UiBorderColor;
            
            _iconColorFocued = style.UiActivePrimary;
            _iconColorIdle = style.IconColor;

            if(_icon)
                _icon.color = IsFocused ? _iconColorFocued : _iconColorIdle;

            _freePanelFill = style.UiElements.FreeWindowFill;
            _freePanelBorder = style.UiElements.FreeWindowOutline;
            _freePanelHeaderShape = style.UiElements.FreeWindowHeaderFill;
            
            _dockedPanelFill = style.UiElements.DockedWindowFill;
            _dockedPanelFill = style.UiElements.DockedWindowFill;
            _dockedPanelBorder = style.UiElements.DockedWindowOutline;
            _dockedPanelHeaderShape = style.UiElements.DockedWindowHeaderFill;
            
            _freeHeaderBgColor = style.UiDark;
            _dockedHeaderBgColor = style.UiMedium;
            
            Header.SetTheme(style);
            SetFreeMovingVisuals(!IsDocked && !GetComponentInParent<ComparePanel>());
            _shadow.effectColor = style.UiDropShadowColor;
            
            OnSetTheme?.Invoke(style);
        }

        /// <summary>
        /// Converts the mouse drag to canvas units, negated. For each edge marked
        /// MouseIntersecting, it adds the drag to the size stored at click, or subtracts it. The
        /// target is this panel, unless GetNextAlignBlock and GetAlignBlock give a block across
        /// that edge. Example: ScaleOnClick.x 300 and drag.x 40 give 340 on the Right edge and 260
        /// on the Left edge.
        /// </summary>
        private void Resize()
        {
            var drag = -InputHandler.MouseDragDelta / MainCanvas.CanvasScale; 
            void TrySetSize(Alignment alignment)
            {
                if (_resizeAreas[alignment].MouseIntersecting == false) return;
                var opposite = alignment.Opposite();
                var block = GetNextAlignBlock(alignment);
                // With no block across the edge, the target falls back to this panel.
                UiBlock targetBlock = block?.GetAlignBlock(opposite) ?? this;

                float GetSize()
                {
                    switch (alignment)
                    {
                        case Top: return targetBlock.ScaleOnClick.y + drag.y;
                        case Bottom: return targetBlock.ScaleOnClick.y - drag.y;
                        case Left: return targetBlock.ScaleOnClick.x - drag.x;
                        case Right: return targetBlock.ScaleOnClick.x + drag.x;
                        default: throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
                    }
                }

                float size = GetSize();
                targetBlock.SetLinearSize(opposite, size);
            }
            foreach (var alignment in AlignmentUtils.AlignmentEdges)
            {
                TrySetSize(alignment);
            }

            // After a docked resize, the offset is reset.
            if (IsDocked) ResetOffset();
        }

        /// <summary>
        /// Recomputes MouseIntersecting for each edge, sets _resizingValid from those flags, then
        /// refreshes hover and the cursor. A docked panel updates only the edges that have a
        /// neighbouring block, and its other edges keep their old values. While a panel is being
        /// dragged, or resizing is not allowed, this cancels instead.
        /// </summary>
        public void ValidateResize()
        {
            if (AnyResizing) return;
            if (DraggedPanel.Value != null || ResizeAllowed == false)
            {
                CancelResize();
                return;
            }
            
            // This local function hides the IsHovered property inside ValidateResize. An edge
            // counts only if the panel has a hovered extra and the mouse is within the rect plus
            // the margin. While the corner handle is hovered, Bottom and Right both count, so the
            // cursor shows BottomRight.
            bool IsHovered(Alignment alignment)
            {
                if (IsHoveredExtras == false) return false;
                var mousePos = UnityEngine.Input.mousePosition;
                if (!RectTr.IntersectsWithMargin(mousePos, ResizeEdgeOffset)) return false;
                if (_resizeButtonHovered)
                {
                    if (alignment == Bottom || alignment == Right) return true;
                }

                return _resizeAreas[alignment].RectTr.Intersects(mousePos);
            }

            foreach (var alignment in AlignmentUtils.AlignmentEdges)
            {
                if (!IsDocked || GetNextAlignBlock(alignment))
                    _resizeAreas[alignment].MouseIntersecting = IsHovered(alignment);
            }

            _resizingValid.Value = _resizeAreas.Values.HasAny(b => b.MouseIntersecting);

            RefreshIsHovered();
            UpdateCursor();
        }

        /// <summary>
        /// Clears the valid flag and the cursor but leaves each edge's MouseIntersecting as it is.
        /// </summary>
        private void CancelResize()
        {
            _resizingValid.Value = false;
            InputHandler.SetIdleCursor();
        }

        /// <summary>
        /// Corners are checked before single edges, in the order TopLeft, BottomRight, TopRight,
        /// BottomLeft. So Top and Left both intersecting give TopLeft, not Top.
        /// </summary>
        private void UpdateCursor()
        {
            CornerAlignment GetState()
            {
                if (Intersects(Top)    && Intersects(Left))   return CornerAlignment.TopLeft;
                if (Intersects(Bottom) && Intersects(Right))  return CornerAlignment.BottomRight;
                if (Intersects(Top)    && Intersects(Right))  return CornerAlignment.TopRight;
                if (Intersects(Bottom) && Intersects(Left))   return CornerAlignment.BottomLeft;
                if (Intersects(Top))                          return CornerAlignment.Top;
                if (Intersects(Bottom))                       return CornerAlignment.Bottom;
                if (Intersects(Left))                         return CornerAlignment.Left;
                if (Intersects(Right))                        return CornerAlignment.Right;
                return CornerAlignment.None;
            }
            bool Intersects(Alignment alignment) => _resizeAreas[alignment].MouseIntersecting;
            InputHandler.SetScaleCursor(GetState());
        }
        /// <summary>
        /// Set when the deferred pointer-down runs. LateUpdate uses it to call OnPointerUp once the
        /// left button is released, even if this object received no release event.
        /// </summary>
        private bool _pointerIsDown;
        public void LateUpdate()
        {
            if (_pointerIsDown && InputHandler.Input.MouseLeft.IsJustReleased) OnPointerUp(null);
            LateUpdateInherited();
            OnLateUpdate?.Invoke();
        }

        /// <summary>
        /// A floating panel that is being dragged only drags, and returns before any resize checks.
        /// Otherwise a hovered panel that is not resizing re-validates its edges every frame, and a
        /// resizing panel applies Resize.
        /// </summary>
        public void Update()
        {
            UpdateInherited();
            OnUpdate?.Invoke();
            if (!IsDocked && IsDragged && !IsResizing)
            {
                Drag();
                return;
            }

            if (IsHovered == true && IsResizing == false)
            {
                ValidateResize();
            }

            if (IsResizing)
            {
                Resize();
            }
        }

        protected virtual void UpdateInherited() {}
        protected virtual void LateUpdateInherited() {}

        /// <summary>
        /// Moves the panel centre to the mouse plus the grab offset. In an undocked drag, the
        /// centre instead sits half the panel's screen height, less 10, below the cursor. Example:
        /// height 200 at scale 1 puts the centre 90 pixels below the cursor and the top edge 10
        /// above it. It then clamps, reports the move, and asks the hovered block for a dock
        /// highlight.
        /// </summary>
        public void Drag()
        {
            RectTr.position = UnityEngine.Input.mousePosition + 
                              (_undockedDrag ? new Vector3(0, -Height * MainCanvas.CanvasScale / 2 + 10) : _dragHeaderOffset);
            KeepPanelInsideWindow();
            OnMoved?.Invoke();
            if (HoveredUiBlock)
            {
                DockHighlight.SetHighlight(HoveredUiBlock.OnDragHover(this));
            }
        }

        /// <summary>
        /// Sets _undockedDrag before grabbing, so Drag uses the hanging offset from the first
        /// frame.
        /// </summary>
        public void ForceSetAsDragged()
        {
            _undockedDrag = true;
            SetDraggedPanel(this);
            RectTr.SetPivot(Vector2.one * 0.5f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SetFocused();
        }
        /// <summary>
        /// Focuses at once. The rest runs in the callback passed to SubscribeNextPointerDown: it
        /// records the size at click, which Resize uses as its base, and starts a resize when
        /// resizing is allowed and valid. A docked panel gets a zero pivot first.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            SetFocused();
            InputHandler.Instance.SubscribeNextPointerDown(() =>
            {
                _pointerIsDown = true;
                SaveSizeOnClick();
                SetFocused();
                //Resizing
                if (ResizeAllowed && _resizingValid)
                {
                    ResizingPanel = this;
                    IsEditingWatchable.Value = true;
                    if (IsDocked) RectTr.SetPivot(Vector2.zero);
                }
            });
        }

        /// <summary>
        /// Does nothing while the left button is still held. Otherwise it ends any resize by
        /// clearing the shared ResizingPanel, along with the editing, resize-valid and
        /// undocked-drag flags.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (InputHandler.Input.MouseLeft.IsPressed) return;
            _pointerIsDown = false;
            ResizingPanel = null;
            IsEditingWatchable.Value = false;
            CancelResize();
            _undockedDrag = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            UpdateCursor();
            LayoutChanged();
        }

        /// <summary>
        /// Turns raycasting back on, after OnGrabbed turned it off for the drag, and lets the
        /// hovered block take the dropped panel.
        /// </summary>
        internal void OnDropped()
        {
            SetRaycastTarget(true);
            HoveredUiBlock?.OnPanelDropped(this);
            LayoutChanged();
        }

        /// <summary>
        /// Sets the pivot to the centre before measuring the offset, so the offset matches how Drag
        /// positions the panel. A docked panel that may dock is undocked, switched to the hanging
        /// drag and moved to the front.
        /// </summary>
        internal void OnGrabbed()
        {
            RectTr.SetPivot(Vector2.one * 0.5f);
            _dragHeaderOffset = RectTr.position - UnityEngine.Input.mousePosition;
            if (DockAllowed && IsDocked)
            {
                UnDock();
                _undockedDrag = true;
                transform.SetAsLastSibling();
            }
            SetRaycastTarget(false);
            SetFocused();
        }

        public void Grab()
        {
            if (GrabAllowed) SetDraggedPanel(this);
        }

        public static void DropDraggedPanel() => SetDraggedPanel(null);
        
        /// <summary>
        /// The old panel is dropped before the value changes and the new one is grabbed after.
        /// Passing null only drops. Passing the current panel drops it and then grabs it again.
        /// </summary>
        public static void SetDraggedPanel(UiPanel panel)
        {
            DraggedPanel.Value?.OnDropped();
            DraggedPanel.Value = panel;
            DraggedPanel.Value?.OnGrabbed();
        }

        /// <summary>
        /// Colours the header icon. A focused floating panel moves to the last sibling, which draws
        /// it above its siblings.
        /// </summary>
        internal void OnSetFocused(bool focused)
        {
            if (Header.Icon)
                Header.Icon.color = focused ? _iconColorFocued : _iconColorIdle;

            if (focused)
            {
                OnFocus?.Invoke();
                if (!IsDocked) transform.SetAsLastSibling();
            }
            else OnBlur?.Invoke();
        }

        public void SetFocused()
        {
            if (!ResizeAllowed) return;
            SetFocusedPanel(this);
        }
        /// <summary>
        /// Null clears the focus. Refocusing the same panel runs its blur and then its focus again.
        /// </summary>
        public static void SetFocusedPanel(UiPanel panel)
        {
            _focusedPanel?.OnSetFocused(false);
            _focusedPanel = panel;
            _focusedPanel?.OnSetFocused(true);
            LayoutChanged();
        }

        private void OnDocked()
        {
            SetFreeMovingVisuals(false);
            LayoutChanged();
        }

        private void OnUndocked()
        {
            SetFreeMovingVisuals(true);
        }

        public void RefreshFreeMovingVisuals()
        {
            SetFreeMovingVisuals(!ForceDockedVisuals && !IsDocked);
        }

        /// <summary>
        /// Switches the header, fill and border sprites, the header colour and the shadow between
        /// floating and docked looks. The minimize toggle's parent is shown only for floating
        /// panels. Setting the toggle off fires Unity's onValueChanged if it was on, which reaches
        /// SetPanelMinimized(false) through the listener added in InitUiPanel.
        /// </summary>
        protected void SetFreeMovingVisuals(bool active, bool resetInteractivity = true)
        {
            //Visuals
            Header.BackgroundImage.color = active ? _freeHeaderBgColor : _dockedHeaderBgColor;
			Header.BackgroundImage.sprite = active ? _freePanelHeaderShape : _dockedPanelHeaderShape;
            _shadow.enabled = active;
            RefreshResizeButtonActive();
            Header.MinimizeToggle.transform.parent.gameObject.SetActive(active);
            Header.MinimizeToggle.isOn = false;
            BackgroundImage.sprite = active ? _freePanelFill : _dockedPanelFill;
            _panelBorder.sprite = active ? _freePanelBorder : _dockedPanelBorder;

            //Interactivity
            if (resetInteractivity)
            {
                RefreshResizeAllowed();
                DockAllowed = true;
            }

            if(!active) SetPanelMinimized(false);
        }

        /// <summary>
        /// Clamps the anchored position using half the screen size in canvas units and half the
        /// panel size. Example: a 1920x1080 screen at scale 1, a 300x200 panel, a 40 taskbar and a
        /// 25 header give x between -1050 and 1050 and y between -595 and 420. OnMoved fires only
        /// when the clamp changed the position.
        /// </summary>
        public void KeepPanelInsideWindow()
        {
            if (IsDocked) return;
            var screen = new Vector2(Screen.width, Screen.height) / 2 / MainCanvas.CanvasScale;
            var size = new Vector2(Width, Height) / 2;
            //Allows the panel to reach partially offscreen
            const float offscreenAllowAmount = 60f;
            var taskbarHeightOffset = MainCanvas.MainTaskbar.TotalTaskbarHeight.Value / 2;
            var minX = -screen.x - size.x + offscreenAllowAmount;
            var maxX = screen.x + size.x - offscreenAllowAmount;
            var minY = -screen.y - size.y + taskbarHeightOffset + Header.Height;
            var maxY = screen.y - size.y - taskbarHeightOffset;
            var prevPos = RectTr.anchoredPosition;
            RectTr.anchoredPosition = new Vector2(Mathf.Max(minX, Mathf.Min(RectTr.anchoredPosition.x, maxX)),
                Mathf.Max(minY, Mathf.Min(RectTr.anchoredPosition.y, maxY)));
            if (RectTr.anchoredPosition != prevPos) OnMoved?.Invoke();
        }
        
        private bool _isMinimized = false;
        private Vector2 _preMinimizedSize;

        /// <summary>
        /// Only a floating panel whose state actually flips animates; otherwise the size is left as
        /// it is and only the content and pivot are set. A pivot of (1,1) during the change keeps
        /// the top-right corner in place.
        /// </summary>
        public void SetPanelMinimized(bool minimize)
        {
            var isChanging = minimize != _isMinimized && !IsDocked;
            _isMinimized = minimize;
            var prePivot = RectTr.pivot;
            RectTr.SetPivot(Vector2.one);

            if (minimize)
            {
                // A panel 40 units tall or less stores the PreferredSize of 150x290 instead of its
                // current size.
                _preMinimizedSize = Height > 40 ? RectTr.rect.size : PreferredSize;
            }
            RefreshResizeButtonActive();
            RefreshResizeAllowed();
            // The minimized width is MinimumSize.x capped at 200, for example 250 becomes 200, and
            // the height is the header's height.
            var targetSize = minimize
                ? new Vector2(Mathf.Min(MinimumSize.x, 200), Header.RectTransform.rect.height)
                : _preMinimizedSize;
            Header.MinimizeToggleIcon.RotateArrowIcon(!minimize);
            if (isChanging)
            {
                _animationTweener?.Kill();
                // Content is shown or hidden, and the pivot restored, only when the tween
                // completes. So content stays visible while shrinking and appears only after the
                // restore finishes.
                _animationTweener = RectTr.DOSizeDelta(targetSize, 0.2f)
                    .OnUpdate(KeepPanelInsideWindow)
                    .OnComplete(() =>
                    {
                        ContentBlock.gameObject.SetActive(!minimize);
                        RectTr.SetPivot(prePivot);
                    });
                return;
            }
            
            ContentBlock.gameObject.SetActive(!minimize);
            RectTr.SetPivot(prePivot);
        }

        protected override Vector2 PreferredSize { get; } = new Vector2(150, 290);

        /// <summary>
        /// The handle shows only when the panel is not minimized, is open and is undocked. Hiding
        /// it also clears its hover flag, so IsHoveredExtras does not stay true.
        /// </summary>
        private void RefreshResizeButtonActive()
        {
            var active = !_isMinimized && IsOpen && !IsDocked;
            _cornerResizeTrigger.gameObject.SetActive(active);
            if (!active) _resizeButtonHovered = false;
        }

        //SECTION: OPEN
        public void FadeClose()
        {
            CanvasGroup.blocksRaycasts = false;
            if (ClosingTarget)
            {
                CanvasGroup.alpha = 0;
                MainCanvas.WhereDidItGo.SetIndicatorDefaultShape(RectTr, ClosingTarget);
                InputHandler.Instance.CallTimer(0.5f, Close);
            }
            else
            {
                RectTr.DOScale(Vector3.one * _fadeCloseSize, _fadeCloseTime).SetEase(Ease.InBack);
                CanvasGroup
                    .DOFade(0, _fadeCloseTime).SetEase(Ease.InCirc)
                    .OnComplete(Close);
            }
        }

        public void Open() => SetOpen(true);

        public void Close() => SetOpen(false);

        /// <summary>
        /// Does nothing when the panel is already in the requested state; SetForcedOpen reapplies
        /// it regardless.
        /// </summary>
        public void SetOpen(bool open)
        {
            if (IsOpen == open) return;
            SetForcedOpen(open);
        }

        /// <summary>
        /// Opening restores a saved dock setting when there is one; otherwise it places the panel
        /// at the next cascade position and focuses it. Closing saves the open setting before
        /// UnDock, then notifies listeners and the UiManager. The object is already inactive when
        /// OnClose runs.
        /// </summary>
        public void SetForcedOpen(bool open)
        {
            SetOpenProperties(open);
            RectTr.localScale = Vector3.one; //required
            if (open)
            {
                var setting = SavedIndividualOpenSetting;
                if (setting != null) TrySetIndividualDockSetting(setting);
                else
                {
                    SetFreeMovingParent();
                    SetAutoPositionAndSize();
                    SetFocused();
                }

                OnOpen?.Invoke();
            }
            else
            {
                SaveMainPanelOpenSetting();
                UnDock();
                OnClose?.Invoke();
                AppManagers.UiManager.Instance.OnCloseUiPanel(this);
                LayoutChanged();
            }
        }

        /// <summary>
        /// The scale reset undoes the shrink left by FadeClose's animation.
        /// </summary>
        public void SetOpenProperties(bool open)
        {
            IsOpen = open;
            gameObject.SetActive(open);
            CanvasGroup.blocksRaycasts = open;
            CanvasGroup.alpha = open ? 1 : 0;
            RectTr.localScale = Vector3.one;
        }
        
        private void SetPanelName(string newName)
        {
            Header.HeaderText.text = newName;
            name = newName;
        }

        /// <summary>
        /// A minimized panel saves its size from before it was minimized, so restoring it brings
        /// back the full size.
        /// </summary>
        protected override Vector2 GetSaveSive() => _isMinimized ? _preMinimizedSize : new Vector2(Width, Height);

        /// <summary>
        /// A non-root panel restored shorter than AbsoluteMinSize.y comes back minimized.
        /// </summary>
        protected override void OnFreeMovingSettingsAssigned()
        {
            if (!IsDockRoot && Height < AbsoluteMinSize.y) SetPanelMinimized(true);
        }

        // this is set dynamically so that is can be consistent when opening new panels after opening one
        private static readonly Vector2 NextPanelPositionOffset = Vector2.one * 20f;
        /// <summary>
        /// Set once, when the class's static fields are initialized, from the screen centre in
        /// pixels, and moved on by each auto-placed panel.
        /// </summary>
        private static Vector2 _nextPanelPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>
        /// Places the panel at the cascade point and moves the point on by (20,20). Each axis wraps
        /// to 25% of the screen once it passes 75%. Example on 1920x1080 from (960,540): y passes
        /// 810 after 14 placements and wraps to 270; x passes 1440 after 25 and wraps to 480. It
        /// then applies the preferred size and clamps.
        /// </summary>
        public void SetAutoPositionAndSize()
        {
            if(IsDocked) return;
            RectTr.position = _nextPanelPosition;
            _nextPanelPosition += NextPanelPositionOffset;
            if (_nextPanelPosition.x > Screen.width * 0.75f)
            {
                _nextPanelPosition = new Vector2(Screen.width * 0.25f, _nextPanelPosition.y);
            }
            if (_nextPanelPosition.y > Screen.height * 0.75f)
            {
                _nextPanelPosition = new Vector2(_nextPanelPosition.x, Screen.height * 0.25f);
            }
            SetPreferredSize();
            KeepPanelInsideWindow();
        }

        /// <summary>
        /// A snapshot of the panel's section reference, its current size and its world position.
        /// </summary>
        public UiFreeMovingRef GetFreeMovingSetting() =>
            new(SectionRef, SectionRefParams, new Vector2(Width, Height), RectTr.position);

        //SECTION: INSTANCES
        private static readonly List<UiPanel> _instances = new List<UiPanel>();

        /// <summary>
        /// Unregisters the panel first, so this happens even when the UiManager is gone and the
        /// rest is skipped. It then clears the resize flag, drops OnMoved listeners and removes the
        /// screen and taskbar handlers.
        /// </summary>
        private void OnDestroyCleanup()
        {
            _instances.Remove(this);
            if (!AppManagers.UiManager.Instance) return;

            _resizingValid.Value = false;

            OnMoved = null;
            if (AppManagers.UiManager.Instance && MainCanvas)
            {
                MainCanvas.OnScreenResize -= KeepPanelInsideWindow;
                MainCanvas.MainTaskbar.TotalTaskbarHeight.OnValueChanged -= KeepPanelInsideWindow;
            }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so enumerators see panels registered or
        /// removed later.
        /// </summary>
        public static IEnumerable<UiPanel> Instances => _instances;
    }
}
