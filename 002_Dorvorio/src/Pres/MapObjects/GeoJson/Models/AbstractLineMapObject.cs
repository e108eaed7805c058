/*
 * Base map object for line features: the constructor reads the feature geometry into lat/lon lines
 * and trims repeated end points. The world-space Line data is built from those points the first
 * time it is read and then cached. Hit tests check the bounding box before the per-line test.
 */
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public abstract class AbstractLineMapObject : MapObject, ILineModel
    {
        protected readonly LatLonLine[] _points;
        private Line[] _lines;

        public abstract bool LoopLine { get; }

        public LatLonLine[] Points => _points;

        protected AbstractLineMapObject(Feature f, SubLayer layer) : base(f, layer)
        {
            var points = LatLonLine.FromGeometry(f.Geometry);
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i].ToVector2s().ToArray();

                // Removes trailing points that equal the first point, so a closed ring [A,B,C,A]
                // becomes [A,B,C]; the length check keeps at least one point, so [A,A] ends as
                // [A].
                while (p.Length > 1 && p[0] == p[^1])
                    p = p.Take(p.Length - 1).ToArray();

                points[i] = new LatLonLine(p.Select(p => new Mapbox.Utils.Vector2d(p.x, p.y)));
            }
            _points = points;
        }

        public Line[] LineData => _lines ??= Line.Create(Points);

        public override bool IntersectsGeo(Vector2 worldPosition, float pointSize) =>
            BoundingBox.ContainsWorld(worldPosition) && Line.Intersects(LineData, worldPosition, pointSize);
    }
}
