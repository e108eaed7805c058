/*
 * Lays out docked UI blocks along one axis and keeps each child linked to its neighbours in that
 * order. Init sets the axis, renames the group and, unless told not to, calls Refresh. Refresh
 * rebuilds the cached child list from the RectTransform's direct children. It then either
 * dissolves a group with one or no children or sorts the children by world position and links each
 * to its neighbours. The size, anchor and empty-space methods read that cached list, so they
 * reflect the children as of the last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public class DockGroup : UiBlock
    {
        /// <summary>
        /// True when any cached direct child is an empty-space block. SectionRefChildren passes its
        /// negation to every child's SectionSetting.
        /// </summary>
        private bool HasEmpty => _blocks.HasAny(b => b.IsUiEmptySpace);
        /// <summary>
        /// Filled only by SetChildrenNeighbours, in the hierarchy order seen before that method
        /// moves siblings. Other methods read it without rebuilding it.
        /// </summary>
        private readonly List<UiBlock> _blocks = new List<UiBlock>();
        public AlignmentAxis ContentAlignment { get; private set; }

        public override Vector2 MinimumSize => AbsoluteMinSize;
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Group;
        public override UiSectionRef[] SectionRefChildren
        {
            get
            {
                // Horizontal groups order children by left anchor. Vertical groups order by 1
                // minus the bottom anchor, so higher blocks come first: anchorMin.y 0.5 gives 0.5
                // and 0 gives 1.
                return _blocks
                    .Where(b => b != null)
                    .OrderBy(b => ContentAlignment == AlignmentAxis.Horizontal
                        ? b.RectTr.anchorMin.x
                        : Mathf.Abs((1f - b.RectTr.anchorMin.y)))
                    .Select(b => b.SectionSetting(!HasEmpty))
                    .ToArray();
            }
        }
        

        /// <summary>
        /// Same as the two-argument overload with refresh set to true.
        /// </summary>
        public DockGroup Init(AlignmentAxis alignmentDirection)
        {
            return Init(alignmentDirection, true);
        }

        // set up group and call refresh children status
        public DockGroup Init(AlignmentAxis alignmentDirection, bool refresh)
        {
            InitSaveSizeOnClick();
            ContentAlignment = alignmentDirection;
            // The main canvas's docked panels root keeps its own name. Only other groups are
            // renamed after their axis.
            if (this != UiManager.Instance.Canvases.MainCanvas.DockedPanelsRoot)
            {
                switch (alignmentDirection)
                {
                    case AlignmentAxis.Horizontal:
                        name = "Horizontal group";
                        break;
                    case AlignmentAxis.Vertical:
                        name = "Vertical group";
                        break;
                }
            }
            // With refresh false, the cached list keeps its previous contents until Refresh is
            // called.
            if (refresh)
            {
                Refresh();
            }
            return this;
        }

        public void Refresh(bool testForRemoval = true)
        {
            SetChildrenNeighbours(testForRemoval);
        }

        /// <summary>
        /// Pins the first listed block to one end of the group and the last to the other.
        /// Horizontally that is left and right; vertically the first is pinned to the top-right and
        /// the last to the bottom-left. It then calls ResetOffset on every block after the anchors
        /// change.
        /// </summary>
        public void FixHoles()
        {
            switch (ContentAlignment)
            {
                case AlignmentAxis.Horizontal:
                    _blocks[0].RectTr.anchorMin = Vector2.zero;
                    _blocks.Last().RectTr.anchorMax = Vector2.one;
                    break;
                case AlignmentAxis.Vertical:
                    _blocks[0].RectTr.anchorMax = Vector2.one;
                    _blocks.Last().RectTr.anchorMin = Vector2.zero;
                    break;
            }
            foreach (var block in _blocks)
            {
                block.RectTr.ResetOffset();
            }
        }

        private void SetChildrenNeighbours(bool testForRemoval)
        {
            // Only direct children are scanned, and children without a UiBlock component are
            // skipped.
            _blocks.Clear();
            foreach (RectTransform child in RectTr)
            {
                var block = child.GetComponent<UiBlock>();
                if (block)
                {
                    _blocks.Add(block);
                }
            }

            // Passing false for testForRemoval skips this step. Otherwise a group other than the
            // docked panels root that holds no block destroys its GameObject. A group holding one
            // block hands that block to ReplaceDockParent instead. Either way the method returns
            // before any neighbours are linked.
            if (_blocks.Count <= 1 & testForRemoval && this != UiManager.Instance.Canvases.MainCanvas.DockedPanelsRoot)
            {
                if (_blocks.Count == 0)
                {
                    Destroy(gameObject);
                }
                else
                {
                    _blocks[0].ReplaceDockParent();
                }
                return;
            }


            switch (ContentAlignment)
            {
                case AlignmentAxis.Horizontal:
                    // Sorted by world x, left to right. Each block loses its old neighbours and
                    // moves to the end of the sibling list, so the hierarchy ends in sorted order.
                    // With blocks A, B and C, B gets A as Left and C as Right, A gets only Right,
                    // and C gets only Left.
                    var sortedHorizontalBlocks = _blocks.OrderBy(block => block.transform.position.x).ToArray();

                    for (int i = 0; i < sortedHorizontalBlocks.Length; i++)
                    {
                        sortedHorizontalBlocks[i].ClearAllNeighbours();
                        sortedHorizontalBlocks[i].transform.SetAsLastSibling();
                        if (i > 0)
                        {
                            sortedHorizontalBlocks[i].SetAlignBlock(sortedHorizontalBlocks[i - 1], Alignment.Left);
                        }
                        if (i < sortedHorizontalBlocks.Length - 1)
                        {
                            sortedHorizontalBlocks[i].SetAlignBlock(sortedHorizontalBlocks[i + 1], Alignment.Right);
                        }
                    }
                    KeepChildBlocksMinSize(Alignment.Left);
                    break;

                case AlignmentAxis.Vertical:
                    // Sorted by ascending world y, so the lowest block comes first. The previous
                    // entry becomes the Bottom neighbour and the next entry the Top neighbour.
                    var sortedVerticalBlocks = _blocks.OrderBy(block => block.transform.position.y).ToArray();

                    for (int i = 0; i < sortedVerticalBlocks.Length; i++)
                    {
                        sortedVerticalBlocks[i].ClearAllNeighbours();
                        sortedVerticalBlocks[i].transform.SetAsLastSibling();
                        if (i > 0)
                        {
                            sortedVerticalBlocks[i].SetAlignBlock(sortedVerticalBlocks[i - 1], Alignment.Bottom);
                        }
                        if (i < sortedVerticalBlocks.Length - 1)
                        {
                            sortedVerticalBlocks[i].SetAlignBlock(sortedVerticalBlocks[i + 1], Alignment.Top);
                        }
                    }
                    KeepChildBlocksMinSize(Alignment.Left);
                    break;
            }
        }

        /// <summary>
        /// Along the group's axis the children's preferred sizes are summed; across it the largest
        /// is taken. Horizontal children of (100, 50) and (200, 80) give (300, 80). An empty list
        /// gives zero.
        /// </summary>
        public Vector2 GetTotalPreferredSize()
        {
            Vector2 vector2 = Vector2.zero;
            float totalChildPreferedX = 0;
            float totalChildPreferedY = 0;
            float maxChildWidth = 0;
            float maxChildHeight = 0;
            
            foreach (var block in _blocks)
            {
                switch (ContentAlignment)
                {
                    case AlignmentAxis.Horizontal:
                        totalChildPreferedX += block.GetPreferredSize().x;
                        maxChildHeight = Mathf.Max(maxChildHeight, block.GetPreferredSize().y);
                        break;
                    case AlignmentAxis.Vertical:
                        maxChildWidth = Mathf.Max(maxChildWidth, block.GetPreferredSize().x);
                        totalChildPreferedY += block.GetPreferredSize().y;
                        break;
                }
            }
            if (ContentAlignment == AlignmentAxis.Vertical)
            {
                totalChildPreferedX = maxChildWidth;
            }
            if (ContentAlignment == AlignmentAxis.Horizontal)
            {
                totalChildPreferedY = maxChildHeight;
            }
            vector2 += new Vector2(totalChildPreferedX, totalChildPreferedY);
            return vector2;
        }

        /// <summary>
        /// Same rule as GetTotalPreferredSize, applied to each child's GetMinSize.
        /// </summary>
        public Vector2 GetTotalMinSize()
        {
            Vector2 vector2 = Vector2.zero;
            float totalChildMinX = 0;
            float totalChildMinY = 0;
            float maxChildWidth = 0;
            float maxChildHeight = 0;
            
            foreach (var block in _blocks)
            {
                switch (ContentAlignment)
                {
                    case AlignmentAxis.Horizontal:
                        totalChildMinX += block.GetMinSize().x;
                        maxChildHeight = Mathf.Max(maxChildHeight, block.GetMinSize().y);
                        break;
                    case AlignmentAxis.Vertical:
                        maxChildWidth = Mathf.Max(maxChildWidth, block.GetMinSize().x);
                        totalChildMinY += block.GetMinSize().y;
                        break;
                }
            }
            if (ContentAlignment == AlignmentAxis.Vertical)
            {
                totalChildMinX = maxChildWidth;
            }
            if (ContentAlignment == AlignmentAxis.Horizontal)
            {
                totalChildMinY = maxChildHeight;
            }
            vector2 += new Vector2(totalChildMinX, totalChildMinY);
            return vector2;
        }

        public DockGroup GetParent(AlignmentAxis axis)
        {
            // Climbs the DockParent chain to the nearest group whose axis matches, this group
            // included. It returns null if the chain ends first.
            return ContentAlignment == axis ? this : DockParent == null ? null : DockParent.GetParent(axis);
        }

        public void KeepChildBlocksMinSize(Alignment direction)
        {
        }

        /// <summary>
        /// Splits the full width evenly in list order at full height. With four blocks each gets
        /// 0.25, and the third spans x 0.5 to 0.75. Refresh(false) then relinks neighbours without
        /// dissolving the group.
        /// </summary>
        public void SimpleForceChildBlockSize()
        {
            if (_blocks == null)
                return;
            var allSpace = 1f / _blocks.Count;
            for (int i = 0; i < _blocks.Count; i++)
            {
                var currentBlock = _blocks[i];
                currentBlock.RectTr.anchorMin = new Vector2(i * allSpace, 0);
                currentBlock.RectTr.anchorMax = new Vector2((i + 1) * allSpace, 1);
                currentBlock.RectTr.ResetOffset();
            }
            Refresh(false);
        }

        public void ForceChildBlockSize()
        {
            print("ForceChildBlockSize()");
            // If the children's summed minimum along the axis exceeds the group's size, the method
            // returns without changing anchors or visiting nested groups.
            float precents = 1;

            switch (ContentAlignment)
            {
                case AlignmentAxis.Horizontal:
                    float totalMimimumRequiredSize = GetTotalMinSize().x;

                    if (totalMimimumRequiredSize > Width)
                    {
                        return;
                    }

                    // The first block's right anchor is its min width over Width, scaled by that
                    // ratio. For Width 400, total min 200 and a first block min of 100, the ratio
                    // is 0.5 and the first block spans 0 to 0.125. A last block of min 100 spans
                    // 0.875 to 1.
                    precents = totalMimimumRequiredSize / Width;
                    SetBlockAnchors(_blocks[0], 0, 0 + ((_blocks[0].GetMinSize().x / Width) * precents));
                    SetBlockAnchors(_blocks[_blocks.Count - 1], 1 - ((_blocks[_blocks.Count - 1].GetMinSize().x / Width) * precents), 1);
                    break;
                case AlignmentAxis.Vertical:
                    // The vertical path only checks that the minimum fits before moving on to
                    // nested groups.
                    float totalMimimumRequiredSizey = GetTotalMinSize().y;

                    if (totalMimimumRequiredSizey > Height)
                    {
                        return;
                    }

                    precents = totalMimimumRequiredSizey / Height;
                    break;
            }

            // Nested groups repeat the same check and anchoring on their own cached children.
            foreach (var block in _blocks)
            {
                if (block is DockGroup)
                {
                    block.GetComponent<DockGroup>().ForceChildBlockSize();
                }
            }
        }

        /// <summary>
        /// Only the coordinate on the group's axis changes; the other coordinate of each anchor is
        /// kept.
        /// </summary>
        private void SetBlockAnchors(UiBlock block, float min, float max)
        {
            switch (ContentAlignment)
            {
                case AlignmentAxis.Horizontal:
                    block.RectTr.anchorMin = new Vector2(min, block.RectTr.anchorMin.y);
                    block.RectTr.anchorMax = new Vector2(max, block.RectTr.anchorMax.y);
                    break;
                case AlignmentAxis.Vertical:
                    block.RectTr.anchorMin = new Vector2(block.RectTr.anchorMin.x, min);
                    block.RectTr.anchorMax = new Vector2(block.RectTr.anchorMax.x, max);
                    break;
            }
        }

        /// <summary>
        /// Searches nested groups depth-first, unlike HasEmpty, which checks only direct children.
        /// Each nested group is searched through its own cached list.
        /// </summary>
        public bool ContainsEmptySpace()
        {
            foreach (var block in _blocks)
            {
                if (block.IsUiEmptySpace)
                    return true;
                if (block is DockGroup dockGroup && dockGroup.ContainsEmptySpace())
                    return true;
            }

            return false;
        }

    }
}
