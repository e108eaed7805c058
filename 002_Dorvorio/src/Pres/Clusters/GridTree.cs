using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.Clusters
{
    /// <summary>
    /// Cluster hierarchy built bottom-up on grids: for each merge threshold, smallest first, the
    /// nodes of the level below are binned into square cells of that size, and every cell with more
    /// than one node gets a parent node at the mean position. A node alone in its cell goes up
    /// unchanged. Depth 0 is the top (largest threshold); the leaves lie deepest.
    /// </summary>
    public class GridTree<TNode> : IFilterTree<TNode>, IDisposable where TNode : IGridTreeNode<TNode>
    {
        private class TreeNode
        {
            public TNode Node;
            public List<TreeNode> Children;
            public bool IsLeaf;
        }

        private List<TreeNode> _roots = new List<TreeNode>();

        private GridTree()
        {
        }

        /// <summary>
        /// Builds the tree from the leaves, one level per threshold.
        /// </summary>
        public static GridTree<TNode> Create(IEnumerable<TNode> leafNodes, float[] mergeThresholds)
        {
            var level = (leafNodes ?? Enumerable.Empty<TNode>())
                .Where(n => n != null)
                .Select(n => new TreeNode { Node = n, IsLeaf = true })
                .ToList();

            foreach (var threshold in mergeThresholds ?? new float[0])
            {
                var cellSize = Mathf.Max(threshold, 1e-6f);
                var next = new List<TreeNode>();
                var cells = level.GroupBy(t => (Mathf.FloorToInt(t.Node.X / cellSize), Mathf.FloorToInt(t.Node.Y / cellSize)));
                foreach (var cell in cells)
                {
                    var members = cell.ToList();
                    if (members.Count == 1)
                    {
                        next.Add(new TreeNode { Node = members[0].Node, Children = members, IsLeaf = members[0].IsLeaf });
                        continue;
                    }

                    var x = members.Average(m => m.Node.X);
                    var y = members.Average(m => m.Node.Y);
                    var parent = members[0].Node.CreateParentNode(members.Select(m => m.Node), x, y);
                    next.Add(new TreeNode { Node = parent, Children = members });
                }
                level = next;
            }

            return new GridTree<TNode> { _roots = level };
        }

        /// <summary>
        /// Walks down from the top. A node that fails the filter is skipped with its subtree. A node
        /// that passes is written out unless some of its children pass at the next depth; then those
        /// children are walked instead. Without includeBranchNodes only leaves are written. Returns
        /// false once the tree is disposed.
        /// </summary>
        public bool FilterNodesNoAlloc(Func<TNode, int, bool> filter, bool includeBranchNodes, List<TNode> output)
        {
            if (_roots == null) return false;
            foreach (var root in _roots)
            {
                Visit(root, 0, filter, includeBranchNodes, output);
            }
            return true;
        }

        private static void Visit(TreeNode treeNode, int depth, Func<TNode, int, bool> filter, bool includeBranchNodes, List<TNode> output)
        {
            if (!filter(treeNode.Node, depth)) return;

            var anyChildPasses = false;
            if (treeNode.Children != null)
            {
                foreach (var child in treeNode.Children)
                {
                    if (filter(child.Node, depth + 1))
                    {
                        anyChildPasses = true;
                        break;
                    }
                }
            }

            if (!anyChildPasses)
            {
                if (treeNode.IsLeaf || includeBranchNodes) output.Add(treeNode.Node);
                return;
            }

            foreach (var child in treeNode.Children)
            {
                Visit(child, depth + 1, filter, includeBranchNodes, output);
            }
        }

        /// <summary>
        /// Drops the tree; later filters return false.
        /// </summary>
        public void Dispose()
        {
            _roots = null;
        }
    }
}
