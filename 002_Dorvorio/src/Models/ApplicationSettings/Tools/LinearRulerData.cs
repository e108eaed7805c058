/*
 * Holds a named ruler as an array of 2D map points and converts it to and from a JSON-serializable
 * DTO whose points are Vector2DJson. A ruler can also be built straight from a GeoJSON LineString
 * feature, taking its name from the feature's "Name" property.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Mapbox.Utils;
using Newtonsoft.Json;

namespace Dorvorio.Models.ApplicationSettings.Tools
{
    /// <summary>
    /// Represent linear ruler
    /// </summary>
    public class LinearRulerData
    {
        /// <summary>
        /// Name of the ruler
        /// </summary>
        public string Name;
        /// <summary>
        /// Location of 2D end points
        /// </summary>
        public Vector2d[] Positions;
    }

    /// <summary>
    /// Serialization object of <see cref="LinearRulerData"/>
    /// </summary>
    public class LinearRulerDataDto : ISerializable<LinearRulerData>
    {
        /// <summary>
        /// Name of the ruler
        /// </summary>
        public string Name;
        /// <summary>
        /// Location of 2D end points
        /// </summary>
        public Vector2DJson[] Positions;

        /// <summary>
        /// Parameterless constructor for Json.NET, which fills the public fields after
        /// construction.
        /// </summary>
        [JsonConstructor]
        public LinearRulerDataDto()
        {
        }

        public LinearRulerDataDto(LinearRulerData data)
        {
            Name = data.Name;
            // Each point is wrapped in a new Vector2DJson, so data.Positions must not be null.
            Positions = data.Positions.Select(p => new Vector2DJson(p)).ToArray();
        }

        /// <summary>
        /// Builds a fresh LinearRulerData, converting each Vector2DJson back with its own
        /// ToNiceObject.
        /// </summary>
        public LinearRulerData ToNiceObject()
        {
            return new LinearRulerData
            {
                Name = Name,
                Positions = Positions.Select(p => p.ToNiceObject()).ToArray(),
            };
        }

        /// <summary>
        /// A scratch list shared by every ParseFeature call. It is cleared at the start of each
        /// call and copied into a new array at the end, so the returned ruler never holds the list
        /// itself.
        /// </summary>
        private static readonly List<Vector2d> _ptCache = new();

        public static LinearRulerData ParseFeature(Feature feature)
        {
            _ptCache.Clear();
            // The geometry is expected to be a LineString; its coordinates become the ruler's
            // points in order.
            var line = feature.Geometry as LineString;
            for (int i = 0; i < line.Coordinates.Count - 1; i++)
            {
                var start = line.Coordinates[i];
                _ptCache.Add(start.ToVector2d());
            }

            return new LinearRulerData
            {
                Name = feature.Properties["Name"].ToString(),
                Positions = _ptCache.ToArray(),
               
            };
        }
    }
}
