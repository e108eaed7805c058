// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
namespace Mapbox.Map
{
    /// <summary>A map tile by zoom, column and row (row 0 at the top).</summary>
    public struct UnwrappedTileId
    {
        /// <summary>Creates the tile id.</summary>
        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        /// <summary>Zoom level.</summary>
        public int Z { get; }

        /// <summary>Column.</summary>
        public int X { get; }

        /// <summary>Row.</summary>
        public int Y { get; }

        /// <inheritdoc />
        public override string ToString() => Z + "/" + X + "/" + Y;
    }
}
