/*
 * Base behaviour for UI panels that either float under the main canvas's free-panel root or sit
 * docked inside nested DockGroup containers, where a docked block's rect is held as anchor
 * fractions of its group with offsets zeroed. DockAt either splits a target's anchor span in half
 * inside the same group, or wraps target and newcomer in a new DockGroup when the side runs across
 * that group's axis. UnDock gives the freed span to a neighbour or slides blocks toward the
 * empty-space block, then returns the block to floating. SetAnchor is the resizing primitive: it
 * clamps one edge between its own and its neighbour's minimum sizes and drags the neighbour's
 * facing edge with it, using the per-side neighbour map. Every block shares static state: the
 * cached main canvas, the single hovered block and the global layout-changed callback. InitUiBlock
 * must run once to normalise the rect and subscribe to pointer-down and dock events; OnDestroy
 * removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    /// <summary>
    /// Unity adds a RectTransform and a CanvasGroup wherever this is attached; concrete subclasses
    /// supply SectionRef, and DockGroup is itself a UiBlock, which is why IsDockGroup and the type
    /// checks in GetMinSize and GetPreferredSize exist.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class UiBlock : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public abstract UiManager.UiSectionRef SectionRef { get; }
        /// <summary>
        /// Each instance gets its own empty array by default, so SectionSetting never receives null
        /// parameters unless a subclass returns null.
        /// </summary>
        public virtual string[] SectionRefParams { get; } = new string[0];

        /// <summary>
        /// Null by default; subclasses that contain child sections override it so SectionSetting
        /// can nest them.
        /// </summary>
        public virtual UiSectionRef[] SectionRefChildren { get; }
        /// <summary>
        /// The layout size comes from GetLayoutSize: a fraction of the parent span along the parent
        /// group's axis when sizeByPercentage is true, pixels otherwise, and 0 for a floating
        /// block.
        /// </summary>
        public UiSectionRef SectionSetting(bool sizeByPercentage) => new UiSectionRef(SectionRef, SectionRefParams, GetLayoutSize(sizeByPercentage), SectionRefChildren);

        #region Constants

        protected readonly Vector2 AbsoluteMinSize = new Vector2(150, 160);
        /// <summary>
        /// Non-group blocks report this as their minimum through GetMinSize; it is also the value
        /// SetLinearSize and SetFreeMovingSetting fall back to when a capped width is over twice
        /// its x component.
        /// </summary>
        public virtual Vector2 MinimumSize { get; } = new Vector2(150, 160);

        /// <summary>
        /// Subclasses may enlarge this; it is the size used when a block is undocked to floating
        /// and the reference that SetSizeDelta caps against.
        /// </summary>
        protected virtual Vector2 PreferredSize => MinimumSize;

        private static MainCanvas _mainCanvas;

        /// <summary>
        /// Resolved once from UiManager on first use and then shared by every block, so it must not
        /// be read before UiManager.Instance and its canvases exist.
        /// </summary>
        protected static MainCanvas MainCanvas => _mainCanvas ?? (_mainCanvas = UiManager.Instance.Canvases.MainCanvas);

        protected static DockGroup DockRoot => MainCanvas.DockedPanelsRoot;

        protected static UiEmptySpace UiEmptySpace => MainCanvas.UiEmptySpace;

        public bool IsDockRoot => this == DockRoot;

        /// <summary>
        /// Empty space is recognised by its section reference, not by its type, so any block
        /// reporting UiSectionRef.Empty ends the walks in UnDock and GetMapUiBlockDirection.
        /// </summary>
        public bool IsUiEmptySpace => SectionRef == UiManager.UiSectionRef.Empty;

        public bool IsDockGroup => this is DockGroup;

        #endregion

        #region Variables

        /// <summary>
        /// Only the immediate parent is checked; a block under the free-panel root or any other
        /// non-group parent gets null here and so counts as floating.
        /// </summary>
        public DockGroup DockParent
        {
            get
            {
                if (RectTr == null || RectTr.parent == null) return null;
                return RectTr.parent.GetComponent<DockGroup>();
            }
        }

        /// <summary>
        /// Both branches reduce to Unity's bool conversion of DockParent, so a destroyed parent
        /// group also makes the block count as not docked.
        /// </summary>
        public bool IsDocked
        {
            get
            {
                if (!DockParent) return false;
                return DockParent;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Plain delegate fields; InitUiBlock adds a deferred layout-change call to OnDock and
        /// OnUndock, OnResized is raised by Unity's dimension callback, and OnDestroying is raised
        /// once from OnDestroy.
        /// </summary>
        public Action OnDock;
        public Action OnUndock;
        public Action OnResized;
        public Action OnDestroying;

        #endregion

        #region State

        /// <summary>
        /// Shared by all blocks; LayoutChanged raises it at once, while the handlers added in
        /// InitUiBlock raise it one frame later through the input handler.
        /// </summary>
        public static Action OnAnyLayoutChanges;

        protected static void LayoutChanged()
        {
            OnAnyLayoutChanges?.Invoke();
        }

        #endregion

        #region Raycast Target
        
        /// <summary>
        /// Records the raw pointer-inside state reported by the EventSystem callbacks, separately
        /// from the combined IsHovered value.
        /// </summary>
        bool _baseIsHovered;

        /// <summary>
        /// DockGroups and blocks already being destroyed never claim or release the global hover.
        /// </summary>
        private bool ReceiveHoverEvents => !IsDestroying && !IsDockGroup;

        /// <summary>
        /// At most one block is hovered at a time across the whole UI; SetHoveredUiBlock is the
        /// only writer.
        /// </summary>
        public static UiBlock HoveredUiBlock { get; private set; }

        internal bool IsHoveredUiBlock => HoveredUiBlock == this;
        /// <summary>
        /// Lets a subclass count as hovered for its own reasons, for example while a child element
        /// is under the pointer, without owning HoveredUiBlock.
        /// </summary>
        protected virtual bool IsHoveredExtras => false;

        /// <summary>
        /// Combines the global hover and the subclass extras into the watchable so observers see
        /// one value; it has to be called again whenever either input changes.
        /// </summary>
        protected void RefreshIsHovered()
        {
            IsHovered.Value = IsHoveredUiBlock || IsHoveredExtras;
        }

        #endregion

        #region References

        private RectTransform _rectTr;
        /// <summary>
        /// The component lookup happens once and is then cached for every later access.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        /// <summary>
        /// Assigned by InitUiBlock for non-group blocks only, so on a DockGroup both stay unset
        /// unless a subclass assigns them, and SetRaycastTarget then changes nothing.
        /// </summary>
        protected Image Image { get; set; }
        protected CanvasGroup CanvasGroup { get; set; }

        /// <summary>
        /// Despite the name, this holds the rect size in pixels (z is 0) captured at the most
        /// recent global pointer-down, refreshed by SaveSizeOnClick.
        /// </summary>
        public Vector3 ScaleOnClick { get; private set; }

        /// <summary>
        /// Returns 0 rather than failing when the RectTransform is missing, so size comparisons
        /// elsewhere treat such a block as empty.
        /// </summary>
        public float Width
        {
            get
            {
                if (!RectTr) return 0;
                return RectTr.rect.width;
            }
        }

        public float Height
        {
            get
            {
                if (!RectTr) return 0;
                return RectTr.rect.height;
            }
        }

        #endregion

        #region Init and Setup 

        /// <summary>
        /// Must run once after the block has been placed under its parent: it adds the graphics
        /// components, turns any pixel offsets of a docked block into anchor fractions, centres a
        /// floating block's anchors, re-applies the current size with capping and subscribes to
        /// pointer and dock events. Calling it twice subscribes the handlers twice.
        /// </summary>
        public void InitUiBlock()
        {
            if (!IsDockGroup)
            {
                Image = gameObject.EnsureComponent<Image>();
                CanvasGroup = gameObject.EnsureComponent<CanvasGroup>();
            }
            if (IsDocked)
            {
                // A centred pivot is assumed by the rect.position arithmetic below, where a rect's
                // x equals minus half its width.
                RectTr.pivot = Vector2.one * 0.5f;

                // Non-zero horizontal offsets mean part of the width is held in pixels; the edges
                // are converted to fractions of the space returned by GetAnchorRectSpace for that
                // side, and SetAnchor then clamps them against neighbours and minimum sizes.
                if (RectTr.offsetMin.x != 0 || RectTr.offsetMax.x != 0)
                {
                    var newXMinLeft = RectTr.rect.position.x * -1;
                    var previousAnchorMinLeft = GetAnchorRectSpace(Alignment.Left).rect.position.x;
                    var previousAnchorSizeLeft = GetAnchorRectSpace(Alignment.Left).rect.width;
                    SetAnchor(Alignment.Left, ((newXMinLeft + previousAnchorMinLeft) / previousAnchorSizeLeft));

                    var newXMaxLeft = RectTr.rect.position.x * -1 + Width;
                    var previousAnchorMinRight = GetAnchorRectSpace(Alignment.Right).rect.position.x;
                    var previousAnchorSizeRight = GetAnchorRectSpace(Alignment.Right).rect.width;

                    SetAnchor(Alignment.Right, ((newXMaxLeft + previousAnchorMinRight) / previousAnchorSizeRight));
                }

                // Same conversion for the vertical edges, measured against the bottom and top
                // anchor spaces.
                if (RectTr.offsetMin.y != 0 || RectTr.offsetMax.y != 0)
                {  
                    var newYMinBottom = RectTr.rect.position.y * -1;
                    var previousAnchorSizeBottom = GetAnchorRectSpace(Alignment.Bottom).rect.height;
                    SetAnchor(Alignment.Bottom,newYMinBottom / previousAnchorSizeBottom);

                    var newYMaxBottom = RectTr.rect.position.y * -1 + Height;
                    var previousAnchorSizeTop = GetAnchorRectSpace(Alignment.Top).rect.height;
                    SetAnchor(Alignment.Top,newYMaxBottom / previousAnchorSizeTop);
                }

                // Once the edges are held as anchors the offsets are cleared so the old pixel
                // extent is not applied on top of them.
                ResetOffset();
            }

            // Centred anchors make sizeDelta equal to the floating block's actual size, which
            // SetSizeDelta and SetLinearSize depend on.
            if (!IsDocked)
                RectTr.SetAnchors(Vector2.one * 0.5f);

            // Re-applying the current width and height with capping shrinks an oversized block;
            // see SetLinearSize for the cap arithmetic. Width is held from the left edge and
            // height from the bottom edge.
            SetLinearSize(Alignment.Left, Width, true);
            SetLinearSize(Alignment.Bottom, Height, true);
            InitSaveSizeOnClick();

            // The layout event is queued for the next frame under a fixed id instead of being
            // raised at once, so listeners see the rect after the docking has settled.
            void InvokeLayoutChanges()
            {
                InputHandler.Instance.CallNextFrameId("OnAnyLayoutChanges",
                    () => { OnAnyLayoutChanges?.Invoke(); }
                );
            }

            // Added only after the setup above, so anchor changes made during initialisation do
            // not raise these handlers.
            OnDock += InvokeLayoutChanges;
            OnUndock += InvokeLayoutChanges;

        }

        /// <summary>
        /// The pointer-down handler is static on InputHandler, so it is removed again from
        /// OnDestroying; without that the handler would keep running on a destroyed block.
        /// </summary>
        protected void InitSaveSizeOnClick()
        {
            InputHandler.OnPointerDown += SaveSizeOnClick;
            OnDestroying += () => InputHandler.OnPointerDown -= SaveSizeOnClick;
        }

        /// <summary>
        /// Stores the rect size at each pointer-down so later code can compare against the size at
        /// the start of a drag or resize.
        /// </summary>
        protected void SaveSizeOnClick()
        {
            if (RectTr == null)
            {
                Debug.LogError("RectTr is null in UiBlock.cs");
                return;
            }

            ScaleOnClick = RectTr.rect.size;
        }

        #endregion

        #region Events

        //called every time dimensions change
        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            // Unity calls this whenever the RectTransform's dimensions change, including during
            // layout passes, so handlers can run several times per frame.
            OnResized?.Invoke();
        }

        #endregion

        #region UnDock

        /// <summary>
        /// Detaches a docked block and turns it into a floating panel. The freed span goes either
        /// through ShiftPosition toward the empty-space block, or to a neighbour in the same group
        /// by anchor union. Neighbour links are then cleared, anchors centred, the preferred size
        /// applied and OnUndock raised.
        /// </summary>
        public void UnDock()
        {
            // Ignored without a UI manager, for floating blocks and for the dock root itself.
            if (!UiManager.Instance) return;
            if (!IsDocked || IsDockRoot || !DockParent) return;
            // The only block directly under the docked root stays docked, so the docked area is
            // never left without a block.
            if (transform.parent == MainCanvas.DockedPanelsRoot.transform && transform.parent.childCount == 1) return;

            // A direction here means a chain of neighbours leads to the empty space;
            // GetMapUiBlockDirection only returns a side that has a local neighbour, so the
            // adjacent block found next is not null in this branch.
            Alignment unDockDirection = GetMapUiBlockDirection();
            var unDockingAdjacent = GetNextAlignBlock(unDockDirection);
            var oldParent = DockParent;

            if (unDockDirection != Alignment.None)
            {
                // The amount is this block's span on that axis, signed by direction. Example: this
                // block spans x 0.5 to 0.75 and undocks to the Right, so 0.25 is passed and the
                // right neighbour's left edge moves from 0.75 to 0.5.
                unDockingAdjacent.ShiftPosition(unDockDirection,
                    GetAnchor(unDockDirection) - GetAnchor(unDockDirection.Opposite())
                );
                SetFreeMovingParent();
                oldParent.Refresh();
            }
            else
            {
                // With no path to empty space the side is picked among local neighbours along the
                // group's axis; because the later checks overwrite earlier ones, Right wins over
                // Left and Bottom wins over Top.
                switch (DockParent.ContentAlignment)
                {
                    case AlignmentAxis.Horizontal:
                        if (GetAlignBlock(Alignment.Left)) unDockDirection = Alignment.Left;
                        if (GetAlignBlock(Alignment.Right)) unDockDirection = Alignment.Right;
                        break;
                    case AlignmentAxis.Vertical:
                        if (GetAlignBlock(Alignment.Top)) unDockDirection = Alignment.Top;
                        if (GetAlignBlock(Alignment.Bottom)) unDockDirection = Alignment.Bottom;
                        break;
                }

                SetFreeMovingParent();
                oldParent.Refresh();

                // Looked up after the reparent, so only this block's stored neighbour links can
                // still supply it; DockParent is now the free root and gives nothing.
                unDockingAdjacent = GetNextAlignBlock(unDockDirection);

                oldParent.Refresh();

                // A group left with one block has handed it its own slot (ReplaceDockParent):
                // that block already fills the span, and its anchors are no longer in the space of
                // this block's, so only a neighbour still in the old group absorbs it.
                if (unDockingAdjacent && unDockingAdjacent.IsDocked && unDockingAdjacent.DockParent == oldParent)
                {
                    // Size of the neighbour before the union, kept as the starting value of the
                    // walk below.
                    var previousSize = unDockingAdjacent.RectTr.rect.size;

                    var extraOffsetDir = unDockingAdjacent.GetMapUiBlockDirection();
                    // The neighbour takes the bounding box of both anchor rects. Example: this
                    // block 0.5 to 0.75 and the neighbour 0.75 to 1 on x give the neighbour 0.5 to
                    // 1.
                    var unionAnchorMin = new Vector2(
                        Mathf.Min(RectTr.anchorMin.x,unDockingAdjacent.RectTr.anchorMin.x),
                        Mathf.Min(RectTr.anchorMin.y,unDockingAdjacent.RectTr.anchorMin.y)
                    );
                    var unionAnchorMax =  new Vector2(
                        Mathf.Max(RectTr.anchorMax.x,unDockingAdjacent.RectTr.anchorMax.x),
                        Mathf.Max(RectTr.anchorMax.y,unDockingAdjacent.RectTr.anchorMax.y)
                    );

                    unDockingAdjacent.RectTr.SetAnchors(unionAnchorMin,unionAnchorMax);
                    unDockingAdjacent.ResetOffset();

                    // When the enlarged neighbour itself leads to empty space, each block along
                    // that chain has its current pixel size re-applied from its far edge;
                    // SetLinearSize goes through SetAnchor, which clamps to minimum sizes and
                    // moves the next block's facing edge.
                    if (extraOffsetDir != Alignment.None)
                    {
                        var extraOffsetSize = previousSize;
                        var neighbour = unDockingAdjacent;
                        
                        while (!neighbour.IsUiEmptySpace)
                        {
                            extraOffsetSize = neighbour.RectTr.rect.size;
                            float linearSizeOffset = extraOffsetDir.GetAxis() == AlignmentAxis.Horizontal
                                ? extraOffsetSize.x
                                : extraOffsetSize.y;

                            neighbour.SetLinearSize(extraOffsetDir.Opposite(), linearSizeOffset);
                            
                            neighbour = neighbour.GetAlignBlock(extraOffsetDir);

                            // Stops at the chain's end as well as at the empty-space block, so a
                            // chain that never reaches empty space still ends.
                            if (!neighbour) break;
                        }
                    }
                }
            }
            // The block no longer belongs to any group, and stale links would make SetAnchor and
            // GetNextAlignBlock act on old neighbours.
            ClearAllNeighbours();

            //move to floating
            RectTr.pivot = Vector2.one * 0.5f;
            RectTr.anchorMin = Vector2.one * 0.5f;
            RectTr.anchorMax = Vector2.one * 0.5f;

            // The preferred size is capped by SetSizeDelta; for a DockGroup, GetPreferredSize
            // gives the total minimum of its contents.
            SetSizeDelta(GetPreferredSize(), true);
            oldParent.Refresh(true);

            OnUndock?.Invoke();
        }

        /// <summary>
        /// Re-applies the current anchors through the clamp so they stay in 0 to 1 and outer edges
        /// touch the parent.
        /// </summary>
        private void SafeAnchors()
        {
            ApplyAnchorsClamped(RectTr.anchorMin, RectTr.anchorMax);
        }

        /// <summary>
        /// Clamps both corners into 0 to 1, then pins every side with no local neighbour to the
        /// parent's edge so a group's children leave no gap. Example: anchorMax.y of 0.9 with no
        /// Top neighbour becomes 1. Offsets are cleared afterwards.
        /// </summary>
        internal void ApplyAnchorsClamped(Vector2 anchorMin, Vector2 anchorMax)
        {
            float ClampF(float value)
            {
                return Mathf.Clamp(value, 0, 1);
            }

            Vector2 ClampV(Vector2 value)
            {
                return new Vector2(ClampF(value.x), ClampF(value.y));
            }

            anchorMin = ClampV(anchorMin);
            anchorMax = ClampV(anchorMax);

            if (!HasLocalNeighbour(Alignment.Top)) anchorMax.y = 1.0f;
            if (!HasLocalNeighbour(Alignment.Bottom)) anchorMin.y = 0f;
            if (!HasLocalNeighbour(Alignment.Left)) anchorMin.x = 0f;
            if (!HasLocalNeighbour(Alignment.Right)) anchorMax.x = 1.0f;

            RectTr.SetAnchors(anchorMin, anchorMax);
            ResetOffset();
        }

        #endregion

        #region DOCK (Simplified with SetAnchor())

        /// <summary>
        /// Docks this block on the given side of a docked target. When the target can't hold both
        /// minimums, it may switch to the target's neighbour with the side reversed. A side along
        /// the target group's axis splits the target's anchor span in half; a side across it wraps
        /// both blocks in a new DockGroup. The newcomer then shrinks to its minimum size.
        /// </summary>
        public void DockAt(UiBlock uiBlockTarget, Alignment onSide)
        {
            if (!UiManager.Instance) return;
            if (!uiBlockTarget || onSide == Alignment.None) return;
            if (GetAlignBlock(onSide.Opposite()) == uiBlockTarget) return; // target is already aligned on the given side of current block   
            // Only docked blocks can take a new neighbour; floating targets are ignored.
            if (!uiBlockTarget.IsDocked) return;

            if (!IsDocked) UnDock();
            ResetOffset();

            // Computed before any redirect below; a match means the side runs along the target
            // group's axis, so this block can become a sibling instead of needing a nested group.
            bool alignmentMatchingDirection = IsAlignmentMatchingDirection(onSide, uiBlockTarget.DockParent.ContentAlignment);

            // When the target lacks room for both minimums, the side with more spare room is used.
            // Example: docking Right of a 300-pixel target with a 150-pixel minimum leaves 150
            // spare; a 500-pixel right neighbour with minimum 150 has 350 spare, so the block
            // docks on that neighbour's Left instead.
            if (!uiBlockTarget.HasSufficientExtraSpace(onSide, GetMinSize()))
            {
                if (uiBlockTarget.GetAlignBlock(onSide))
                {
                    switch (onSide)
                    {
                        case Alignment.Top:
                        case Alignment.Bottom:
                            if (uiBlockTarget.Height - GetMinSize().y <
                                uiBlockTarget.GetAlignBlock(onSide).Height -
                                uiBlockTarget.GetAlignBlock(onSide).GetMinSize().y)
                            {
                                uiBlockTarget = uiBlockTarget.GetAlignBlock(onSide);
                                onSide = onSide.Opposite();
                            }

                            break;
                        case Alignment.Left:
                        case Alignment.Right:
                            if (uiBlockTarget.Width - GetMinSize().x <
                                uiBlockTarget.GetAlignBlock(onSide).Width -
                                uiBlockTarget.GetAlignBlock(onSide).GetMinSize().x)
                            {
                                uiBlockTarget = uiBlockTarget.GetAlignBlock(onSide);
                                onSide = onSide.Opposite();
                            }

                            break;
                    }
                }
            }


            if (alignmentMatchingDirection)
            {
                // Becoming a child of the target's group is what makes IsDocked true and lets
                // SetAnchor and SetMinSize below operate.
                SetParent(uiBlockTarget.DockParent.RectTr);

                var tMin = uiBlockTarget.RectTr.anchorMin;
                var tMax = uiBlockTarget.RectTr.anchorMax;

                switch (onSide)
                {
                    // This block takes the half of the target's span on the docking side and the
                    // target keeps the other half. Example: a target at y 0.2 to 0.8 docked at Top
                    // leaves this block at 0.5 to 0.8 and the target at 0.2 to 0.5.
                    case Alignment.Top:
                        RectTr.anchorMin =
                            new Vector2(tMin.x,
                                tMin.y + (tMax.y - tMin.y) / 2);
                        RectTr.anchorMax = tMax;
                        uiBlockTarget.RectTr.anchorMax = new Vector2(tMax.x, RectTr.anchorMin.y);
                        break;
                    case Alignment.Bottom:
                        RectTr.anchorMin = tMin;
                        RectTr.anchorMax =
                            new Vector2(tMax.x, tMax.y - (tMax.y - tMin.y) / 2);
                        uiBlockTarget.RectTr.anchorMin = new Vector2(tMin.x, RectTr.anchorMax.y);
                        break;
                    case Alignment.Left:
                        RectTr.anchorMin = tMin;
                        RectTr.anchorMax =
                            new Vector2(
                                tMax.x -
                                (tMax.x - tMin.x) / 2,
                                tMax.y);
                        uiBlockTarget.RectTr.anchorMin =
                            new Vector2(RectTr.anchorMax.x, tMin.y);
                        break;
                    case Alignment.Right:
                        RectTr.anchorMin =
                            new Vector2(tMin.x +
                                        (tMax.x - tMin.x) / 2,
                                tMin.y);
                        RectTr.anchorMax = tMax;
                        uiBlockTarget.RectTr.anchorMax = new Vector2(RectTr.anchorMin.x, tMax.y);
                        break;
                    case Alignment.None:
                        break;
                }

                uiBlockTarget.ResetOffset();
                ResetOffset();

                // The group is refreshed with its children now sharing the old span so they are
                // laid out together.
                DockParent.Refresh(true);
               
                // A zero width or height after the refresh makes the whole docking run again with
                // the same target and side.
                if (Width == 0 || Height == 0)
                {
                    print("docking bug");
                    DockAt(uiBlockTarget, onSide);
                }
            }


            if (!alignmentMatchingDirection)
            {
                // The target's original group, refreshed after the target has been moved into the
                // new container.
                var WasAddedTo = uiBlockTarget.DockParent;
                //create container
                var dockGroup = UiSetupProvider.NewRectTransformObject("DockGroup", uiBlockTarget.DockParent)
                    .gameObject.AddComponent<DockGroup>();

                // The new group takes the target's exact slot in the old group, then both blocks
                // are moved in and stretched to fill it.
                dockGroup.RectTr.anchorMin = uiBlockTarget.RectTr.anchorMin;
                dockGroup.RectTr.anchorMax = uiBlockTarget.RectTr.anchorMax;
                dockGroup.ResetOffset();

                uiBlockTarget.SetParent(dockGroup);
                SetParent(dockGroup.RectTr);

                AlignmentAxis ax = AlignmentAxis.Horizontal;
                uiBlockTarget.Stretch();
                Stretch();

                //fix def @<->@------->
                //     to @<->@<------->
                _neighbourBlocks[onSide.Opposite()] = uiBlockTarget;

                switch (onSide)
                {
                    case Alignment.Top:
                        // Each case splits the new group at its middle on the side facing the
                        // target; Top and Bottom make a vertical group, Left and Right a
                        // horizontal one.
                        SetAnchor(onSide.Opposite(), 0.5f, true);
                        ax = AlignmentAxis.Vertical;
                        break;
                    case Alignment.Bottom:
                        SetAnchor(onSide.Opposite(), 0.5f, true);
                        ax = AlignmentAxis.Vertical;
                        break;
                    case Alignment.Left:
                        SetAnchor(onSide.Opposite(), 0.5f, true);
                        ax = AlignmentAxis.Horizontal;
                        break;
                    case Alignment.Right:
                        SetAnchor(onSide.Opposite(), 0.5f, true);
                        ax = AlignmentAxis.Horizontal;
                        break;
                    case Alignment.None:
                        break;
                }

                uiBlockTarget.ResetOffset();
                ResetOffset();
                if (WasAddedTo)
                    WasAddedTo.Refresh(true);
                // The axis is handed to the new group only after both children are placed and
                // split.
                dockGroup.Init(ax);
            }

            // Pulls the opposite edge toward the docking edge, so SetAnchor's clamp leaves the
            // newcomer at its minimum size and the rest of the span goes to the block on the other
            // side.
            SetMinSize(onSide);
            OnDock?.Invoke();
            return;
        }

        /// <summary>
        /// Sets an anchor on the desired side within constraints that are safe
        /// </summary>
        /// <param name="onSide">side to operate on</param>
        /// <param name="value">the anchor position you want to set. Clamped within bounds of next and previous anchor or min size</param>
        public void SetAnchor(Alignment onSide, float value, bool overrideMinSize = false)
        {
            //bottomAnchor, topAnchor, leftAnchor, rightAnchor
            if (onSide == Alignment.None) return;
            // Floating blocks are sized through sizeDelta, so anchor edits are ignored for them.
            if (!IsDocked) return;

            switch (onSide)
            {
                case Alignment.Top:
                case Alignment.Bottom:
                    // When the group can't hold the total minimum of its children on this axis,
                    // the group forces child sizes itself and no single edge is moved.
                    if (DockParent.Height < DockParent.GetTotalMinSize().y)
                    {
                        DockParent.SimpleForceChildBlockSize();
                        return;
                    }

                    break;
                case Alignment.Left:
                case Alignment.Right:
                    if (DockParent.Width < DockParent.GetTotalMinSize().x)
                    {
                        DockParent.SimpleForceChildBlockSize();
                        return;
                    }

                    break;
            }

            var targetOnSide = onSide.Opposite();
            // The neighbour may lie outside this block's group: GetNextAlignBlock climbs parent
            // groups until one has a block on that side.
            var neighbour = GetNextAlignBlock(onSide);
            var predAnchor = 0f;
            var succAnchor = 1f;

            // predAnchor and succAnchor bound the new edge: this block keeps its own minimum, and
            // the neighbour keeps its minimum measured in its own anchor space.
            var anchorRange = FloatRange.One;
            float ClampAnchor(float a) => anchorRange.Clamp(a);

            switch (onSide)
            {
                // Example: in an 800-pixel tall space with 160-pixel minimums, a bottom edge at
                // 0.3 gives a lower bound of 0.5; a neighbour whose top is 1 gives an upper bound
                // of 0.8, so a requested 0.9 becomes 0.8. Without a neighbour the edge goes to 1.
                case Alignment.Top:
                    if (neighbour)
                    {
                        succAnchor = (neighbour.RectTr.anchorMax.y -
                                      neighbour.GetMinSize().y /
                                      neighbour.GetAnchorRectSpace(targetOnSide).rect.height);

                        (neighbour as DockGroup)?.KeepChildBlocksMinSize(targetOnSide);
                    }
                    else
                        value = 1f;

                    predAnchor = (GetMinSize().y / GetAnchorRectSpace(onSide).rect.height) +
                                 RectTr.anchorMin.y;
                    value = Mathf.Clamp(value, predAnchor, succAnchor);

                    RectTr.anchorMax = new Vector2(RectTr.anchorMax.x, ClampAnchor(value));

                    // The neighbour's facing edge follows this edge so the two blocks neither
                    // overlap nor leave a gap.
                    if (neighbour)
                    {
                        neighbour.RectTr.anchorMin =
                            new Vector2(neighbour.RectTr.anchorMin.x, RectTr.anchorMax.y);
                        neighbour.ResetOffset();
                    }

                    break;
                // Mirror of Top: the neighbour below sets the lower bound and this block's own
                // minimum the upper bound; with no neighbour the edge goes to 0.
                case Alignment.Bottom:
                    if (neighbour)
                    {
                        predAnchor =
                            (neighbour.RectTr.anchorMin.y +
                             neighbour.GetMinSize().y /
                             neighbour.GetAnchorRectSpace(targetOnSide).rect.height);

                        (neighbour as DockGroup)?.KeepChildBlocksMinSize(targetOnSide);
                    }
                    else
                        value = 0f;

                    succAnchor = RectTr.anchorMax.y -
                                 GetMinSize().y / GetAnchorRectSpace(onSide).rect.height;
                    value = Mathf.Clamp(value, predAnchor, succAnchor);

                    RectTr.anchorMin = new Vector2(RectTr.anchorMin.x, ClampAnchor(value));

                    if (neighbour)
                    {
                        neighbour.RectTr.anchorMax =
                            new Vector2(neighbour.RectTr.anchorMax.x, RectTr.anchorMin.y)
                            ;
                        neighbour.ResetOffset();
                    }

                    break;
                // Horizontal counterpart of Bottom, using widths of the anchor spaces.
                case Alignment.Left:
                    if (neighbour)
                    {
                        predAnchor =
                            (neighbour.RectTr.anchorMin.x +
                             neighbour.GetMinSize().x /
                             neighbour.GetAnchorRectSpace(targetOnSide).rect.width);

                        (neighbour as DockGroup)?.KeepChildBlocksMinSize(targetOnSide);
                    }
                    else
                        value = 0f;

                    succAnchor =
                        RectTr.anchorMax.x -
                        GetMinSize().x / GetAnchorRectSpace(onSide).rect.width;
                    value = Mathf.Clamp(value, predAnchor, succAnchor);

                    RectTr.anchorMin = new Vector2(ClampAnchor(value), RectTr.anchorMin.y);

                    if (neighbour)
                    {
                        neighbour.RectTr.anchorMax =
                            new Vector2(RectTr.anchorMin.x, neighbour.RectTr.anchorMax.y);
                        neighbour.ResetOffset();
                    }

                    break;
                // Horizontal counterpart of Top, using widths of the anchor spaces.
                case Alignment.Right:
                    if (neighbour)
                    {
                        succAnchor = (neighbour.RectTr.anchorMax.x -
                                      neighbour.GetMinSize().x /
                                      neighbour.GetAnchorRectSpace(targetOnSide).rect.width);

                        (neighbour as DockGroup)?.KeepChildBlocksMinSize(targetOnSide);
                    }
                    else
                        value = 1f;

                    predAnchor =
                        (GetMinSize().x / GetAnchorRectSpace(onSide).rect.width) + RectTr.anchorMin.x;
                    value = Mathf.Clamp(value, predAnchor, succAnchor);

                    RectTr.anchorMax = new Vector2(ClampAnchor(value), RectTr.anchorMax.y);

                    if (neighbour)
                    {
                        neighbour.RectTr.anchorMin =
                            new Vector2(RectTr.anchorMax.x, neighbour.RectTr.anchorMin.y);
                        neighbour.ResetOffset();
                    }

                    break;
            }

            // Applied last so any side left without a neighbour is snapped back to the parent
            // edge.
            SafeAnchors();
        }

        /// <summary>
        /// Maps a side to its anchor component; None or any other value throws.
        /// </summary>
        public float GetAnchor(Alignment side)
        {
            switch (side)
            {
                case Alignment.Top:
                    return RectTr.anchorMax.y;
                case Alignment.Bottom:
                    return RectTr.anchorMin.y;
                case Alignment.Left:
                    return RectTr.anchorMin.x;
                case Alignment.Right:
                    return RectTr.anchorMax.x;
                default:
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }
        }

        /// <summary>
        /// Sets the pixel size along one axis while the edge named by alignment stays put. Docked
        /// blocks convert size to an anchor span and move the opposite edge through SetAnchor,
        /// which enforces minimums. Floating blocks move the pivot to that edge, set sizeDelta,
        /// then re-centre the pivot. Example: Left, 200 pixels, an 800-pixel space and anchorMin.x
        /// 0.1 put the right edge at 0.35.
        /// </summary>
        public void SetLinearSize(Alignment alignment, float size, bool capSize = false)
        {
            if (alignment == Alignment.None) return;
            var targetOnSide = alignment.Opposite();

            // With capSize, any size above twice MinimumSize.x becomes MinimumSize.x, for heights
            // too. Example: with 150 as the minimum width, 320 becomes 150 while 290 is kept.
            if (capSize && size > MinimumSize.x * 2)
            {
                size = MinimumSize.x;
            }

            if (IsDocked)
            {
                var rectSpace = GetAnchorRectSpace(targetOnSide);
                float pivotPoint = 0;
                float anchorSize = 0;

                switch (alignment)
                {
                    case Alignment.Top:
                        anchorSize = size / rectSpace.rect.height;
                        pivotPoint = RectTr.anchorMax.y - anchorSize;
                        break;
                    case Alignment.Bottom:
                        anchorSize = size / rectSpace.rect.height;
                        pivotPoint = RectTr.anchorMin.y + anchorSize;
                        break;
                    case Alignment.Left:
                        anchorSize = size / rectSpace.rect.width;
                        pivotPoint = RectTr.anchorMin.x + anchorSize;
                        break;
                    case Alignment.Right:
                        anchorSize = size / rectSpace.rect.width;
                        pivotPoint = RectTr.anchorMax.x - anchorSize;
                        break;
                }

                SetAnchor(targetOnSide, pivotPoint);
                ResetOffset();
            }
            else
            {
                switch (alignment)
                {
                    case Alignment.Top:
                        RectTr.SetPivot(new Vector2(RectTr.pivot.x, 1));
                        SetSizeDelta(new Vector2(RectTr.sizeDelta.x, Mathf.Max(GetMinSize().y, size)), capSize);
                        break;
                    case Alignment.Bottom:
                        RectTr.SetPivot(new Vector2(RectTr.pivot.x, 0));
                        SetSizeDelta(new Vector2(RectTr.sizeDelta.x, Mathf.Max(GetMinSize().y, size)), capSize);
                        break;
                    case Alignment.Left:
                        RectTr.SetPivot(new Vector2(0, RectTr.pivot.y));
                        SetSizeDelta(new Vector2(Mathf.Max(GetMinSize().x, size), RectTr.sizeDelta.y), capSize);
                        break;
                    case Alignment.Right:
                        RectTr.SetPivot(new Vector2(1, RectTr.pivot.y));
                        SetSizeDelta(new Vector2(Mathf.Max(GetMinSize().x, size), RectTr.sizeDelta.y), capSize);
                        break;
                    case Alignment.None:
                        break;
                }

                RectTr.SetPivot(Vector2.one * 0.5f);
            }
        }

        /// <summary>
        /// Docked blocks are resized from their top and left edges; floating blocks through
        /// sizeDelta, both with capping.
        /// </summary>
        public void SetMinimumSize()
        {
            SetSize(MinimumSize);
           
        }
        
        public void SetPreferredSize()
        {
            SetSize(PreferredSize);
        }

        private void SetSize(Vector2 size)
        {
            if (IsDocked)
            {
                SetLinearSize(Alignment.Top, size.y, true);
                SetLinearSize(Alignment.Left, size.x, true);
                return;
            }

            SetSizeDelta(size, true);
        }

        /// <summary>
        /// Asks for the opposite edge to meet the given edge; SetAnchor's clamp stops it at this
        /// block's minimum. Example: for Top in a 1000-pixel tall space with a 160-pixel minimum,
        /// the bottom edge ends 0.16 below the top.
        /// </summary>
        public void SetMinSize(Alignment fromSide)
        {
            switch (fromSide)
            {
                case Alignment.Top:
                    SetAnchor(fromSide.Opposite(), RectTr.anchorMax.y);
                    return;
                case Alignment.Bottom:
                    SetAnchor(fromSide.Opposite(), RectTr.anchorMin.y);
                    return;
                case Alignment.Left:
                    SetAnchor(fromSide.Opposite(), RectTr.anchorMin.x);
                    return;
                case Alignment.Right:
                    SetAnchor(fromSide.Opposite(), RectTr.anchorMax.x);
                    return;
            }
        }

        /// <summary>
        /// Pixels beyond the minimum on each axis, never negative. Example: a 400-pixel-wide block
        /// with a 150 minimum has 250 left over.
        /// </summary>
        public Vector2 GetLeftoverSpace()
        {
            return new Vector2(Mathf.Max(0, RectTr.rect.width - GetMinSize().x),
                Mathf.Max(0, RectTr.rect.height - GetMinSize().y));
        }

        #endregion

        #region Swap place

        /// <summary>
        /// The block takes over its parent group's rect state; the group is moved to the free-panel
        /// root and destroyed. Ignored when the parent is the dock root.
        /// </summary>
        public void ReplaceDockParent()
        {
            if (!IsDocked || !DockParent || DockParent.IsDockRoot) return;

            var tmpParent = DockParent;
            SwitchPlaces(DockParent, false);
            // Unity performs Destroy at the end of the frame, and destroying a GameObject also
            // destroys its children.
            if (tmpParent)
                Destroy(tmpParent.gameObject);
        }

        /// <summary>
        /// Copies the other block's rect state onto this one. With switchBack the other block
        /// receives this block's old state and its group is refreshed; without it the other block
        /// is only moved to the free-panel root.
        /// </summary>
        public void SwitchPlaces(UiBlock switchBlock, bool switchBack = true)
        {
            var original = GetRectTransformState();

            SetRectTransformState(switchBlock.GetRectTransformState());
            if (switchBack)
            {
                switchBlock.SetRectTransformState(original);
                
                switchBlock.DockParent?.Refresh(true);
            }
            else
            {
                switchBlock.SetFreeMovingParent();
            }
            
            DockParent?.Refresh();
        }

        #endregion

        #region Util

        public void SetFreeMovingParent() => SetParent(MainCanvas.FreePanelsRoot);

        /// <summary>
        /// Returns the rect against which an edge's anchor fraction is turned into pixels. An edge
        /// facing a local neighbour uses the parent group; an outer edge recurses up to the
        /// enclosing group's space. Returns null for None.
        /// </summary>
        public RectTransform GetAnchorRectSpace(Alignment onSide)
        {
            if (onSide == Alignment.None) return null;
            RectTransform parent = transform.parent.RectTr();
            
            if (IsDocked && !GetAlignBlock(onSide))
                parent = DockParent.GetAnchorRectSpace(onSide);

            return parent;
        }

        /// <summary>
        /// The fit must be strict. Example: a 320-pixel-tall target with a 160 minimum can't take a
        /// newcomer with a 160 minimum on Top or Bottom.
        /// </summary>
        public bool HasSufficientExtraSpace(Alignment onSide, Vector2 newNeighbourMinSize)
        {
            switch (onSide)
            {
                case Alignment.None:
                    return false;
                case Alignment.Top:
                case Alignment.Bottom:
                    if (Height <= GetMinSize().y + newNeighbourMinSize.y)
                        return false;
                    break;
                case Alignment.Left:
                case Alignment.Right:
                    if (Width <= GetMinSize().x + newNeighbourMinSize.x)
                        return false;
                    break;
            }

            return true;
        }

        public Vector2 GetPreferredSize()
        {
            // A group's size is the total minimum of its contents, so groups report that value as
            // both their preferred and minimum size.
            if (this is DockGroup dg) return dg.GetTotalMinSize();
            return PreferredSize;
        }

        public Vector2 GetMinSize()
        {
            if (this is DockGroup dg) return dg.GetTotalMinSize();
            return MinimumSize;
        }

        /// <summary>
        /// The map always holds all four sides, so writing or reading Alignment.None is not a valid
        /// key and the lookup throws.
        /// </summary>
        public void SetAlignBlock(UiBlock uiBlock, Alignment onside)
        {
            _neighbourBlocks[onside] = uiBlock;
        }

        public UiBlock GetAlignBlock(Alignment onSide)
        {
            return _neighbourBlocks[onSide];
        }


        /// <summary>
        /// Uses Unity's overloaded equality, so a destroyed neighbour counts as absent.
        /// </summary>
        public bool HasLocalNeighbour(Alignment onSide)
        {
            return _neighbourBlocks[onSide] != null;
        }


        /// <summary>
        /// Returns the local neighbour if present, otherwise the first ancestor group's neighbour
        /// on that side; null at the dock root or when floating.
        /// </summary>
        public UiBlock GetNextAlignBlock(Alignment onSide)
        {
            if (onSide == Alignment.None) return null;
            if (GetAlignBlock(onSide)) return GetAlignBlock(onSide);
            if (IsDockRoot) return null;
            return DockParent?.GetNextAlignBlock(onSide);
        }

        public bool IsAlignmentMatchingDirection(Alignment alignment, AlignmentAxis direction)
        {
            if (alignment == Alignment.None) return false;

            switch (direction)
            {
                case AlignmentAxis.Horizontal:
                    if (alignment == Alignment.Left || alignment == Alignment.Right) return true;
                    break;
                case AlignmentAxis.Vertical:
                    if (alignment == Alignment.Top || alignment == Alignment.Bottom) return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Finds the first side whose chain of neighbours reaches the empty-space block, or a
        /// nested group on the crossing axis that contains it. Sides are tried in the order of
        /// Alignment values 1 to 4, so that order breaks ties; those values must be the four sides
        /// held in the neighbour map.
        /// </summary>
        public Alignment GetMapUiBlockDirection()
        {
            if (!IsDocked || IsUiEmptySpace) return Alignment.None;

            for (int i = 1; i < 5; i++)
            {
                UiBlock b = this;

                for (Alignment alignment = (Alignment) i;
                    b.GetAlignBlock(alignment);
                    b = b.GetAlignBlock(alignment))
                {
                    var blockInDir = b.GetAlignBlock(alignment);
                    if (blockInDir.IsUiEmptySpace) return alignment;

                    DockGroup dockGroup = blockInDir as DockGroup;
                    if (dockGroup != null && dockGroup.ContentAlignment == DockParent.ContentAlignment.Opposite())
                    {
                        if (dockGroup.ContainsEmptySpace())
                            return alignment;
                    }
                }
            }

            return Alignment.None;
        }

        /// <summary>
        /// Moves the block's edge opposite to the direction by anchorSize. If this block also leads
        /// to empty space, its other edge moves too and the next block is shifted the same way. The
        /// chain slides over until the empty-space block, whose direction is None, only grows.
        /// </summary>
        internal void ShiftPosition(Alignment direction, float anchorSize)
        {
            var opp = direction.Opposite();
            var pivot = GetAnchor(opp);

            RectTr.SetSingleAnchor(opp, pivot - anchorSize, true);
            if (GetMapUiBlockDirection() != Alignment.None)
            {
                float anchorSizeAnother = GetAnchor(direction);
                RectTr.SetSingleAnchor(direction, anchorSizeAnother - anchorSize, true);
                GetNextAlignBlock(direction)?.ShiftPosition(direction, anchorSize);
            }
        }

        #endregion

        #region Interface

        public void OnPointerEnter(PointerEventData eventData)
        {
            _baseIsHovered = true;
            TryPointerEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _baseIsHovered = false;
            TryPointerExit();
        }
        
        /// <summary>
        /// If IsHovered is already true, even through IsHoveredExtras alone, this block doesn't
        /// take the global hover.
        /// </summary>
        protected void TryPointerEnter() {
            if ( ! ReceiveHoverEvents) return;
            if (IsHovered) return;
            SetHoveredUiBlock(this);
            MouseEnter();
        }

        /// <summary>
        /// Clears the global hovered block whichever block it currently is, then notifies the
        /// subclass.
        /// </summary>
        protected void TryPointerExit() {
            if ( ! ReceiveHoverEvents) return;
            if ( ! IsHovered) return;
            SetHoveredUiBlock(null);
            MouseExit();
        }

        public virtual void MouseEnter() { }
        public virtual void MouseExit() { }

        /// <summary>
        /// Both the old and the new block refresh their watchables, so the old one turns false
        /// before the new one turns true; passing null only clears.
        /// </summary>
        internal static void SetHoveredUiBlock(UiBlock block) {
            var previous = HoveredUiBlock;
            HoveredUiBlock = block;
            previous?.RefreshIsHovered();
            HoveredUiBlock?.RefreshIsHovered();
        }

        #endregion

        #region DragPanelReceive

        /// <summary>
        /// Checks whether the dragged block's minimum fits in this block's leftover space on the
        /// hovered side. Otherwise the neighbour on that side is tested with the side reversed, as
        /// in DockAt. Example: 100 leftover pixels and a 160 minimum fail here, but a neighbour
        /// with 200 leftover makes the result valid and points at it.
        /// </summary>
        private DockValidation ValidateDocking(UiBlock testForDocking, Alignment alignment)
        {
            DockValidation result = new DockValidation(){
                IsActive = alignment != Alignment.None,
                Alignment = alignment.GetCornerAlignment(),
                Section = this,
            };

            // Hovering no area gives an inactive, invalid result that still names this block.
            if (!result.IsActive) return result;

            switch (alignment)
            {
                case Alignment.Top:
                case Alignment.Bottom:
                    result.IsValid = GetLeftoverSpace().y >= testForDocking.GetMinSize().y;

                    if (!result.IsValid)
                    {
                        var neighbour = GetAlignBlock(alignment);

                        if (neighbour)
                        {
                            result.IsValid = neighbour.GetLeftoverSpace().y >= testForDocking.GetMinSize().y;
                            result.Section = neighbour;
                            result.Alignment = alignment.Opposite().GetCornerAlignment();
                        }
                    }

                    break;
                case Alignment.Left:
                case Alignment.Right:
                    result.IsValid = GetLeftoverSpace().x >= testForDocking.GetMinSize().x;

                    if (!result.IsValid)
                    {
                        var neighbour = GetAlignBlock(alignment);

                        if (neighbour)
                        {
                            result.IsValid = neighbour.GetLeftoverSpace().x >= testForDocking.GetMinSize().x;
                            result.Section = neighbour;
                            result.Alignment = alignment.Opposite().GetCornerAlignment();
                        }
                    }

                    break;
            }

            return result;
        }

        protected DockValidation GenericDockValidation(UiBlock dragged)
        {
            // Only a docked block accepts drops, and only for a dragged block that is floating.
            if (!IsDocked || dragged.IsDocked) return DockValidation.None;
            return ValidateDocking(dragged, GetHoverArea());
        }

        protected void GenericPanelDrop(UiBlock dropped)
        {
            // The area is taken from the mouse position at drop time, and the checks on the
            // validation result decide whether DockAt runs.
            DockValidation result = ValidateDocking(dropped, GetHoverArea());
            
            if (result.IsValid) {
                dropped.DockAt(result.Section, result.Alignment.GetAlignment());
            }
        }

        public virtual DockValidation OnDragHover(UiBlock dragged)
        {
            return GenericDockValidation(dragged);
        }

        public virtual void OnPanelDropped(UiBlock dropped)
        {
            GenericPanelDrop(dropped);
        }

        #endregion

        #region Private Utility

        public Alignment GetHoverArea()
        {
            return RectTr.GetDockingHoverArea(UnityEngine.Input.mousePosition);
        }

        /// <summary>
        /// Example: a block spanning x 0.25 to 0.75 in a horizontal group returns 0.5 as a
        /// percentage, or its pixel width otherwise.
        /// </summary>
        protected float GetLayoutSize(bool percentage)
        {
            if (!DockParent) return 0;
            switch (DockParent.ContentAlignment)
            {
                case AlignmentAxis.Horizontal:
                    if (percentage) return (RectTr.anchorMax.x - RectTr.anchorMin.x);
                    return Width;
                case AlignmentAxis.Vertical:
                    if (percentage) return (RectTr.anchorMax.y - RectTr.anchorMin.y);
                    return Height;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Applies a saved floating position and size. Docked blocks are ignored, and invalid
        /// settings let a UiPanel choose its own placement. A width over twice the minimum falls
        /// back to the minimum width; the rect is then kept inside the free-panel root.
        /// </summary>
        public void SetFreeMovingSetting(UiFreeMovingRef.Settings settings)
        {
            if (IsDocked) return;

            SetFreeMovingParent();

            if (!settings.IsValid)
            {
                (this as UiPanel)?.SetAutoPositionAndSize();
                return;
            }

            Vector2 size = settings.Size;
            if (size.x > MinimumSize.x * 2)
            {
                size.x = MinimumSize.x;
            }

            RectTr.SetAnchors(Vector2.one * 0.5f);
            RectTr.position = settings.Position;
            SetSizeDelta(size, true);
            RectTr.KeepInBounds(transform.parent.RectTr());

            OnFreeMovingSettingsAssigned();
        }

        /// <summary>
        /// Example with a preferred size of 150 by 160: 350 by 250 becomes 150 by 160, while 290 by
        /// 230 stays, because width is capped above twice and height above one and a half times the
        /// preferred value.
        /// </summary>
        protected void SetSizeDelta(Vector2 size, bool capSizes)
        {
            if (capSizes)
            {
                if (size.x > PreferredSize.x * 2)
                {
                    size.x = PreferredSize.x;
                }

                if (size.y > PreferredSize.y * 1.5f)
                {
                    size.y = PreferredSize.y;
                }
            }

            RectTr.sizeDelta = size;
        }

        protected virtual void OnFreeMovingSettingsAssigned() { }

        #endregion

        #region Client Side

        public void SetRaycastTarget(bool value)
        {
            if (Image)
            {
                Image.raycastTarget = value;
            }

            if (CanvasGroup)
            {
                CanvasGroup.blocksRaycasts = value;
            }
        }

        /// <summary>
        /// Docked blocks record the direction toward empty space and their pixel size along their
        /// group's axis; floating blocks record world position and GetSaveSive's size.
        /// </summary>
        public IndividualLayoutSetting GetIndividualLayoutSetting()
        {
            IndividualLayoutSetting result = new IndividualLayoutSetting() {
                IsDocked = IsDocked,
            };
            
            if (IsDocked) {
                result.EmptySpaceAlignment = GetMapUiBlockDirection();

                switch (DockParent.ContentAlignment) {
                    case AlignmentAxis.Horizontal:
                        result.DockedSize = Width;
                        break;
                    case AlignmentAxis.Vertical:
                        result.DockedSize = Height;
                        break;
                }
            } else {
                result.FreeMovingSetting = new UiFreeMovingRef.Settings()
                {
                    Position = RectTr.position,
                    Size = GetSaveSive(),
                };
            }

            return result;
        }

        protected virtual Vector2 GetSaveSive()
        {
            return new Vector2(Width, Height);
        }

        /// <summary>
        /// Restores a saved layout by docking against the empty space on the side facing the saved
        /// direction. Example: empty space that lay to the Right gives a dock on its Left, then the
        /// saved width is applied from the left edge, with capping. A null setting is ignored.
        /// </summary>
        public void TrySetIndividualDockSetting(IndividualLayoutSetting setting)
        {
            if (setting == null) return;

            if (setting.IsDocked)
            {
                Alignment alignment = setting.EmptySpaceAlignment.Opposite();

                DockAt(MainCanvas.UiEmptySpace, alignment);
                SetLinearSize(alignment, setting.DockedSize, true);
            }
            else
            {
                SetFreeMovingSetting(setting.FreeMovingSetting);
            }
        }
        /// <summary>
        /// Keys are kept and only set to null, because removing them would make later lookups
        /// throw.
        /// </summary>
        public void ClearAllNeighbours()
        {
            _neighbourBlocks[Alignment.Top] = null;
            _neighbourBlocks[Alignment.Bottom] = null;
            _neighbourBlocks[Alignment.Left] = null;
            _neighbourBlocks[Alignment.Right] = null;
        }
        #endregion
        private readonly Dictionary<Alignment, UiBlock> _neighbourBlocks = new Dictionary<Alignment, UiBlock>() {
            {Alignment.Top, null},
            {Alignment.Bottom, null},
            {Alignment.Left, null},
            {Alignment.Right, null}
        };

        /// <summary>
        /// Set at the start of OnDestroy and used to stop hover handling on a block being
        /// destroyed.
        /// </summary>
        public bool IsDestroying { get; private set; }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // The flag is set and resize listeners dropped before OnDestroying runs, so handlers
            // reached during teardown see the block as destroying.
            IsDestroying = true;
            OnResized = null;
            OnDestroying?.Invoke();
        }

        public void SetParent()
        {
            // Re-attaches to the current parent only to bring the local scale back to one.
            SetParent(transform.parent.RectTr());
            transform.localScale = Vector3.one;
        }
        public void SetParent(RectTransform parent)
        {
            // Transform.SetParent keeps world position by default, which can change the local
            // scale under a scaled parent, so the scale is reset to one.
            transform.SetParent(parent);
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Lets a UiBlock be passed wherever a RectTransform is expected, as in SetParent calls
        /// with a DockGroup.
        /// </summary>
        public static implicit operator RectTransform(UiBlock v) => v.RectTr;

        public RectTransform ResetOffset()
        {
            return RectTr.ResetOffset();
        }

        public RectTransform Stretch()
        {
            return RectTr.Stretch();
        }

        public RectTransformState GetRectTransformState()
        {
            return RectTr.GetRectTransformState();
        }

        public void SetRectTransformState(RectTransformState state)
        {
            // SetParent runs afterwards so the applied state is followed by a local scale of one.
            RectTr.SetRectTransformState(state);
            SetParent();
        }

        /// <summary>
        /// Combined hover state written only by RefreshIsHovered; true when this block owns the
        /// global hover or the subclass extras report hovering.
        /// </summary>
        public BoolWatchable IsHovered = new BoolWatchable(false);
    }
}
