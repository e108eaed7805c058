/*
 * Chooses which pooled visualizer type a map object gets and routes Get and Return calls to the
 * matching VisualizerFactory methods. It also parses polygon render types. Surface-typed polygons
 * get surface visualizers, other polygons get polygon visualizers, and lines and points get their
 * own types. ReturnVisualizer makes the same choice again from the visualizer's MapObject. The
 * GeoType and DataType must therefore still match their values at Get time; otherwise the as-cast
 * yields null and the factory ignores it.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using System;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Shared.Models.GeoJson;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorvorio.Pres.Factories
{
    public static class VisualizerManager
    {
        /// <summary>
        /// The selection depends only on the map object's own GeoType; viewMode plays no part in
        /// it.
        /// </summary>
        public static MapObjectVisualizer GetVisualizer(MapObject mapObject, Transform parent, ViewType viewMode)
        {
            return GetVisualizer(mapObject, mapObject.GeoType, parent);
        }

        /// <summary>
        /// The type argument decides the branch, but for polygons DataType is still read from
        /// mapObject.
        /// </summary>
        public static MapObjectVisualizer GetVisualizer(
            MapObject mapObject,
            GeoType type,
            Transform parent
        )
        {
            switch (type)
            {
                case GeoType.Polygon:
                    if(mapObject.DataType == Shared.Models.Internal.DataManagement.DataType.Surface)
                        return VisualizerFactory.GetSurfaceVisualizer(parent);
                    return VisualizerFactory.GetPolygonVisualizer(parent);
                case GeoType.Line:
                    return VisualizerFactory.GetLineVisualizer(parent);

                case GeoType.Point:
                    return VisualizerFactory.GetPointVisualizer(parent);

                // Any GeoType other than Polygon, Line or Point throws, before any pool is
                // touched.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static void ReturnVisualizer(MapObjectVisualizer vis)
        {
            // For example, a Polygon map object with DataType Surface goes back through
            // ReturnSurfaceVisualizer, and any other Polygon goes through ReturnPolygonVisualizer.
            switch (vis.MapObject.GeoType)
            {
                case GeoType.Polygon:
                    if(vis.MapObject.DataType == Shared.Models.Internal.DataManagement.DataType.Surface)
                        VisualizerFactory.ReturnSurfaceVisualizer((vis as SurfaceVisualizer)!);
                    else
                        VisualizerFactory.ReturnPolygonVisualizer((vis as PolygonVisualizer)!);
                    break;
                case GeoType.Line:
                    VisualizerFactory.ReturnLineVisualizer((vis as LineVisualizer)!);
                    break;


                case GeoType.Point:
                    VisualizerFactory.ReturnPointVisualizer((vis as PointVisualizer)!);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Parses a polygon render type, case-insensitive.
        /// Returns Fill when the string is empty or unknown.
        /// </summary>
        public static PolygonRenderType Parse(string typeString)
        {
            // Enum.TryParse ignores case, so "fill" gives Fill, and it also accepts numeric
            // strings. A null string passes the first check but fails TryParse, so it also falls
            // back to Fill.
            if (typeString != string.Empty && Enum.TryParse(typeString, true, out PolygonRenderType type))
                return type;
            return PolygonRenderType.Fill; //Default polygon render type
        }
    }
}
