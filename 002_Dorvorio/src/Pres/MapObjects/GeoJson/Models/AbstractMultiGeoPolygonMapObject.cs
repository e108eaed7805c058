/*
 * Polygon map object that holds two extra polygon sets, P10Geo and P90Geo, beside the feature's
 * own polygons. Each set turns into cached Line data on demand. Assigning a set drops its cache so
 * the lines are rebuilt on the next read. Subclasses react to geometry rebuilds through
 * HandleGeometryUpdated, which the base polygon class triggers after regenerating its data.
 */
using System.Linq;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    /// <summary>
    /// Abstract MapObject which manages the retrieval of additional P10 and P90 polygons alongside its GeoJson feature geometry.
    /// </summary>
    public abstract class AbstractMultiGeoPolygonMapObject : AbstractPolygonMapObject, IMultiplePolygonModel
    {
        private LatLonPolygon[] _p10Geo;
        private LatLonPolygon[] _p90Geo;
        private Line[] _geoP10MeshData;
        private Line[] _geoP90MeshData;


        /// <summary>
        /// Starts false; this class only exposes the flag and never reads it.
        /// </summary>
        public readonly BoolWatchable AdditionalGeoAreVisible = new BoolWatchable(false);

        public LatLonPolygon[] P10Geo
        {
            get => _p10Geo;
            // Clearing the cached lines makes GeoP10MeshData rebuild from the new polygons on its
            // next read.
            set
            {
                _p10Geo = value;
                _geoP10MeshData = null;
            }
        }

        public LatLonPolygon[] P90Geo
        {
            get => _p90Geo;
            set
            {
                _p90Geo = value;
                _geoP90MeshData = null;
            }
        }



        /// <summary>
        /// Returns the cached lines, or builds and caches them when P10Geo has entries; a null or
        /// empty set yields null, which is not cached, so the check repeats on every read.
        /// </summary>
        public Line[] GeoP10MeshData => _geoP10MeshData ??
                                               (P10Geo != null && P10Geo.Any()
                                                ? _geoP10MeshData = Line.Create(P10Geo)
                                                : null);

        public Line[] GeoP90MeshData => _geoP90MeshData ??
                                               (P90Geo != null && P90Geo.Any()
                                                ? _geoP90MeshData = Line.Create(P90Geo)
                                                : null);

        protected AbstractMultiGeoPolygonMapObject(Feature f, SubLayer layer) :
            base(f, layer)
        {
            // The base class fires OnMeshDataCreated at the end of GenerateGeometryData, so
            // subclasses run HandleGeometryUpdated after every geometry rebuild.
            OnMeshDataCreated += HandleGeometryUpdated;
        }

        protected abstract void HandleGeometryUpdated();
    }
}
