/*
 * Turns UTM points into Unity world positions. The x and y values (easting, northing) go through
 * GeoConversions.UtmToLatLon for the given zone, then through MapManager's GeoToWorldPosition, and
 * the original z becomes the world height multiplied by _heightScale.
 */
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Geometry;
using UnityEngine;

namespace Dorvorio.Core.Utils.PointTransformations
{
     public class UtmToLatLonInWorldPointTransformation : IPointTransformation
    {
        private readonly float _heightScale;

        public UtmToLatLonInWorldPointTransformation() : this(0.01f)
        {
        }

        public UtmToLatLonInWorldPointTransformation(float heightScale)
        {
            _heightScale = heightScale;
        }

        public Vector3[] Transform(Vector3[] points, string geodeticDatum, int utmZone)
        {
            var worldPoints = UtmToLatLon(points, geodeticDatum, utmZone)
                .Select(LatLonToWorldPos)
                .ToArray();
            // Zip pairs results with inputs by index. For example, z = 250 at the default scale of
            // 0.01 gives a world y of 2.5, while world x and z come from the map.
            return worldPoints
                .Zip(points, (worldPoint, originalPoint) => new Vector3(worldPoint.x, originalPoint.z * _heightScale
                , worldPoint.z))
                .ToArray();
        }

        private Vector3 LatLonToWorldPos(IPosition latLon)
        {
            return AppManagers.MapManager.Instance.GeoToWorldPosition(new Mapbox.Utils.Vector2d(
                latLon.Longitude,
                latLon.Latitude
            ));
        }

        private IPosition[] UtmToLatLon(Vector3[] points, string datum, int utmZone)
        {
            var x = points.Select(point => (double) point.x).ToArray();
            var y = points.Select(point => (double) point.y).ToArray();
            var position = new IPosition[x.Length];
            for (var i = 0; i < x.Length; i++)
            {
                // Easting goes in Latitude and northing in Longitude, matching how the converter
                // classes' UtmToLatLon methods read positions.
                position[i] = new Position(x[i], y[i]);
            }

            return GeoConversions.UtmToLatLon(position, utmZone);
        }
    }
}
