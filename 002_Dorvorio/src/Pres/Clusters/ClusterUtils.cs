/*
 * Declares generic contracts for node trees: self-referencing node types that combine into parent
 * nodes, tree nodes holding child collections, and a filter that writes into a caller-owned list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.Clusters
{
    public interface IClusterNode<TNode> where TNode : IClusterNode<TNode>
    {
        bool IsWithinMergeThreshold(TNode node, float threshold);
        TNode CreateParentNode(IEnumerable<TNode> nodes);
    }
    public interface ITreeNode<TTreeNode, TSubNode> where TTreeNode : ITreeNode<TTreeNode, TSubNode>
    {
        TSubNode Node { get; }
        ICollection<TTreeNode> Children { get; }
    }
    public interface IFilterTree<TNode>
    {
        /// <summary>
        /// Matches go into the supplied output list rather than a returned collection, so the
        /// caller owns and reuses it.
        /// </summary>
        bool FilterNodesNoAlloc(Func<TNode, int, bool> filter, bool includeBranchNodes, List<TNode> output);
    }
    public interface IGridTreeNode<TNode> where TNode : IGridTreeNode<TNode>
    {
        float X { get; }
        float Y { get; }

        TNode CreateParentNode(IEnumerable<TNode> childNodes, float x, float y);
    }
}
