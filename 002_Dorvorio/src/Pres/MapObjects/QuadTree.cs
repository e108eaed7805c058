using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
    /// <summary>
    /// Spatial index of items with rectangular bounds (world x and z as the rect's x and y). Each
    /// item is kept in the deepest tile that holds its bounds whole; a tile splits into four when it
    /// holds more than its capacity and may still subdivide. Items outside the tree's area stay in
    /// the root tile and are still found.
    /// </summary>
    public class QuadTree<T>
    {
        /// <summary>
        /// One tile of the tree: its area and the items kept in it.
        /// </summary>
        public class Tile
        {
            internal readonly List<(T Item, Rect Bounds)> Items = new List<(T, Rect)>();
            internal Tile[] Children;
            internal readonly int Depth;

            public Rect Area { get; }

            internal Tile(Rect area, int depth)
            {
                Area = area;
                Depth = depth;
            }

            /// <summary>
            /// The items kept in this tile (not those of its sub-tiles).
            /// </summary>
            public IEnumerable<T> ReturnQuadTreeTileItems()
            {
                return Items.Select(i => i.Item);
            }
        }

        private readonly int _maxSubdivisions;
        private readonly int _tileCapacity;
        private readonly Dictionary<T, Tile> _tileOfItem = new Dictionary<T, Tile>();
        private Tile _root;

        /// <summary>
        /// maxSubdivisions limits the depth of the tree; tileCapacity is the item count above which
        /// a tile splits.
        /// </summary>
        public QuadTree(Rect area, int maxSubdivisions, int tileCapacity = 16)
        {
            _maxSubdivisions = maxSubdivisions;
            _tileCapacity = tileCapacity;
            _root = new Tile(area, 0);
        }

        /// <summary>
        /// Adds the item with its bounds; an item already in the tree is moved to the new bounds.
        /// </summary>
        public void Add(T item, Rect bounds)
        {
            if (item == null) return;
            RemoveItem(item);
            Insert(_root, item, bounds);
        }

        /// <summary>
        /// Removes the items; items not in the tree are ignored.
        /// </summary>
        public void Remove(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                RemoveItem(item);
            }
        }

        /// <summary>
        /// Removes one item; false when it was not in the tree.
        /// </summary>
        public bool Remove(T item)
        {
            return RemoveItem(item);
        }

        /// <summary>
        /// Every item whose bounds overlap the area (edges included), each once.
        /// </summary>
        public IEnumerable<T> GetInArea(Rect area)
        {
            var result = new List<T>();
            Collect(_root, area, result, true);
            return result;
        }

        /// <summary>
        /// Grows the tree's area to also cover the given bounds; the items are re-sorted into the
        /// new tiles. Nothing changes when the area already covers them.
        /// </summary>
        public void ExtendBoundingBox(Rect bounds)
        {
            var area = _root.Area;
            if (bounds.xMin >= area.xMin && bounds.xMax <= area.xMax && bounds.yMin >= area.yMin && bounds.yMax <= area.yMax)
            {
                return;
            }

            var extended = Rect.MinMaxRect(
                Mathf.Min(area.xMin, bounds.xMin), Mathf.Min(area.yMin, bounds.yMin),
                Mathf.Max(area.xMax, bounds.xMax), Mathf.Max(area.yMax, bounds.yMax));

            var all = AllEntries(_root).ToList();
            _tileOfItem.Clear();
            _root = new Tile(extended, 0);
            foreach (var (item, itemBounds) in all)
            {
                Insert(_root, item, itemBounds);
            }
        }

        /// <summary>
        /// Every tile that holds at least one item.
        /// </summary>
        public IEnumerable<Tile> GetSubTilesWithItems()
        {
            var tiles = new List<Tile>();
            CollectTiles(_root, tiles);
            return tiles;
        }

        private void Insert(Tile tile, T item, Rect bounds)
        {
            while (true)
            {
                if (tile.Children == null)
                {
                    tile.Items.Add((item, bounds));
                    _tileOfItem[item] = tile;
                    if (tile.Items.Count > _tileCapacity && tile.Depth < _maxSubdivisions)
                    {
                        Split(tile);
                    }
                    return;
                }

                var child = tile.Children.FirstOrDefault(c => Contains(c.Area, bounds));
                if (child == null)
                {
                    tile.Items.Add((item, bounds));
                    _tileOfItem[item] = tile;
                    return;
                }

                tile = child;
            }
        }

        private void Split(Tile tile)
        {
            var a = tile.Area;
            var halfW = a.width / 2;
            var halfH = a.height / 2;
            tile.Children = new[]
            {
                new Tile(new Rect(a.xMin, a.yMin, halfW, halfH), tile.Depth + 1),
                new Tile(new Rect(a.xMin + halfW, a.yMin, halfW, halfH), tile.Depth + 1),
                new Tile(new Rect(a.xMin, a.yMin + halfH, halfW, halfH), tile.Depth + 1),
                new Tile(new Rect(a.xMin + halfW, a.yMin + halfH, halfW, halfH), tile.Depth + 1),
            };

            var items = tile.Items.ToArray();
            tile.Items.Clear();
            foreach (var (item, bounds) in items)
            {
                Insert(tile, item, bounds);
            }
        }

        private bool RemoveItem(T item)
        {
            if (item == null || !_tileOfItem.TryGetValue(item, out var tile)) return false;
            _tileOfItem.Remove(item);
            var comparer = EqualityComparer<T>.Default;
            return tile.Items.RemoveAll(i => comparer.Equals(i.Item, item)) > 0;
        }

        private static void Collect(Tile tile, Rect area, List<T> result, bool isRoot)
        {
            foreach (var (item, bounds) in tile.Items)
            {
                if (Overlaps(bounds, area)) result.Add(item);
            }

            if (tile.Children == null) return;
            foreach (var child in tile.Children)
            {
                if (Overlaps(child.Area, area)) Collect(child, area, result, false);
            }
        }

        private static void CollectTiles(Tile tile, List<Tile> tiles)
        {
            if (tile.Items.Count > 0) tiles.Add(tile);
            if (tile.Children == null) return;
            foreach (var child in tile.Children)
            {
                CollectTiles(child, tiles);
            }
        }

        private static IEnumerable<(T, Rect)> AllEntries(Tile tile)
        {
            foreach (var entry in tile.Items) yield return entry;
            if (tile.Children == null) yield break;
            foreach (var child in tile.Children)
            {
                foreach (var entry in AllEntries(child)) yield return entry;
            }
        }

        private static bool Contains(Rect outer, Rect inner)
        {
            return inner.xMin >= outer.xMin && inner.xMax <= outer.xMax && inner.yMin >= outer.yMin && inner.yMax <= outer.yMax;
        }

        private static bool Overlaps(Rect a, Rect b)
        {
            return a.xMin <= b.xMax && a.xMax >= b.xMin && a.yMin <= b.yMax && a.yMax >= b.yMin;
        }
    }
}
