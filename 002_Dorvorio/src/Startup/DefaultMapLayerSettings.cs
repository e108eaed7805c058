/*
 * Builds default display settings for map sublayers, picking a preset by each sublayer's data
 * type. Each preset property calls one of three builders, for generic, point or polygon layers, so
 * every read returns a new SubLayerSettings object. GetDefaultMainLayerSettings relies on this
 * when it stamps id, type, name and order onto each copy. Data types without their own preset fall
 * back to a point, polygon or general preset according to their geometry kind.
 */
using System;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Startup
{
    public class DefaultMapLayerSettings
    {
        /// <summary>
        /// Licence preset: order 3, medium labels from zoom 6 to 21, layer zoom range 4 to 21,
        /// drawn at 0.75 opacity.
        /// </summary>
        SubLayerSettings Licences => GetMapLayerSettings(3, false, new LabelSettings(Size.Medium, new FloatRange(6, 21)), new FloatRange(4, 21), allowTints: true, opacity: 0.75f);
        /// <summary>
        /// Outlined polygons with line thickness 2, labels switched off, a quarter opacity and a
        /// layer zoom range of 0 to 21.
        /// </summary>
        SubLayerSettings ApaArea => GetPolygonSettings(new LabelSettings(enabled: false, new FloatRange(6, 21), Size.Small), new FloatRange(0, 21), 0.25f, PolygonRenderType.Outline, 2);

        SubLayerSettings Blocks => GetPolygonSettings(new LabelSettings(true, new FloatRange(6, 21), Size.Small), new FloatRange(0, 21), 0.25f,PolygonRenderType.Outline, 0);
        /// <summary>
        /// Same polygon preset as Blocks, but returned with IsEnabled false, so quadrants start
        /// switched off; SubAreas below does the same.
        /// </summary>
        SubLayerSettings Quadrants {
            get
            {
                var settings = GetPolygonSettings(new LabelSettings(true, new FloatRange(6, 21), Size.Small), new FloatRange(0, 21), 0.25f, PolygonRenderType.Outline, 0);
                settings.IsEnabled = false;
                return settings;
            }
        }
        SubLayerSettings SubAreas {
            get
            {
                var settings = GetPolygonSettings(new LabelSettings(true, new FloatRange(6, 21), Size.Small), new FloatRange(0, 21), 0.25f, PolygonRenderType.Outline, 0);
                settings.IsEnabled = false;
                return settings;
            }
        }
        SubLayerSettings PaleoGeography => GetMapLayerSettings(99, false, new LabelSettings(Size.Medium, new FloatRange(7, 21)), new FloatRange(5, 21));
        SubLayerSettings FaultsAndBoundaries => GetMapLayerSettings(99, false, new LabelSettings(Size.Medium, new FloatRange(7, 21)), new FloatRange(5, 21));

        SubLayerSettings Fields => GetPolygonSettings(new LabelSettings(Size.Large, new FloatRange(5, 21)), new FloatRange(4, 21), 1f, PolygonRenderType.Outline, 4);
        SubLayerSettings Discoveries => GetMapLayerSettings(2, false, new LabelSettings(Size.Medium, new FloatRange(8, 21)), new FloatRange(4, 21), allowTints: true);
        /// <summary>
        /// Both the label and the layer zoom ranges stop at 8, the lowest upper bound of all the
        /// presets here.
        /// </summary>
        SubLayerSettings Pipelines => GetMapLayerSettings(orderIndex: 1, false, new LabelSettings(Size.Medium, new FloatRange(6, 8)), new FloatRange(4, 8));

        SubLayerSettings Surfaces => GetPolygonSettings(new LabelSettings(true, new FloatRange(1, 21), Size.Medium), new FloatRange(1, 21), 1, PolygonRenderType.Fill, 0);
        /// <summary>
        /// Structural elements are filled and outlined at half opacity with a thin 0.3 line, while
        /// surfaces above use a plain fill at full opacity and no line.
        /// </summary>
        SubLayerSettings StructuralElements => GetPolygonSettings(new LabelSettings(true, new FloatRange(1, 21), Size.Medium), new FloatRange(1, 21), 0.5f, PolygonRenderType.FillAndOutline, 0.3f);
        
        SubLayerSettings General => GetMapLayerSettings(99, false, new LabelSettings(Size.Medium, FullZoomRange), FullZoomRange);
        SubLayerSettings Polygon => GetPolygonSettings(new LabelSettings(Size.Medium, new FloatRange(6, 21)), new FloatRange(4, 21), 1, PolygonRenderType.Fill, 2);
        /// <summary>
        /// Point labels sit at the bottom corner and are shifted by Vector2.down * 20, that is (0,
        /// -20).
        /// </summary>
        SubLayerSettings Point => GetPointSettings(new LabelSettings(true, new FloatRange(6, 21), Size.Small, CornerAlignment.Bottom, Vector2.down*20), new FloatRange(1, 21));

        /// <summary>
        /// Returns a fresh 1 to 21 range each time it is read.
        /// </summary>
        public static FloatRange FullZoomRange => new FloatRange(1, 21);


        /// <summary>
        /// Generic preset with saturation fixed at 0.9 and an empty name for the caller to fill in.
        /// </summary>
        static SubLayerSettings GetMapLayerSettings(int orderIndex, bool useClusters, ILabelSettings labelSettings, FloatRange layerZoomRange, bool allowTints = false, float opacity = 1)
        {
            return new SubLayerSettings()
            {
                Name = "",
                IsEnabled = true,
                OrderIndex = orderIndex,
                UseClusters = useClusters,
                LabelSettings = labelSettings,
                ZoomRange = layerZoomRange,
                Opacity = opacity,
                Saturation = 0.9f,
            };
        }
        /// <summary>
        /// Point preset: never clustered, small point size, full opacity and saturation, and no
        /// order index set here.
        /// </summary>
        static SubLayerSettings GetPointSettings(ILabelSettings labelSettings, FloatRange layerZoomRange)
        {
            return new SubLayerSettings()
            {
                Name = "",
                IsEnabled = true,
                UseClusters = false,
                PointSize = Size.Small,
                LabelSettings = labelSettings,
                ZoomRange = layerZoomRange,
                Opacity = 1,
                Saturation = 1,
            };
        }

        /// <summary>
        /// Polygon preset: the caller chooses fill, outline or both, plus the line thickness, and
        /// saturation is fixed at 0.9.
        /// </summary>
        static SubLayerSettings GetPolygonSettings(ILabelSettings labelSettings, FloatRange layerZoomRange, float opacity, PolygonRenderType renderType, float lineThickness)
        {
            return new SubLayerSettings()
            {
                Name = "",
                IsEnabled = true,
                LabelSettings = labelSettings,
                ZoomRange = layerZoomRange,
                PolygonRenderType = renderType,
                LineThickness = lineThickness,
                Opacity = opacity,
                Saturation = 0.9f,
            };
        }


        public IMainLayerSettings GetDefaultMainLayerSettings(AbstractContent content)
        {
            var ds = content.GetDataSource();
            int i = 0;
            // Holds one slot per sublayer, or is empty when the content has no data source;
            // SubLayers must yield no more items than SubLayerCount, or writing a slot fails.
            var slSettings = new SubLayerSettings[ds?.SubLayerCount ?? 0];
            if (ds != null)
                foreach (IEditableSublayer sl in ds.SubLayers)
                {
                    // GetSettings returns a fresh object on each call, so setting fields here
                    // never changes another sublayer's settings.
                    var settings = GetSettings(sl.DataTypeInfo.Type);
                    settings.ContentId = sl.ContentId;
                    settings.DataType = sl.DataTypeInfo.Type;
                    settings.Name = sl.Name;
                    // The position in the data source replaces the preset's order index: for
                    // example, the first sublayer gets 0 even when it uses the Licence preset
                    // built with 3.
                    settings.OrderIndex = i;
                    slSettings[i] = settings;
                    i++;
                }
            // Without a data source, or when its id or name is null, the content's own id and name
            // are used.
            var contentId = ds?.ContentId ?? content.ContentId;
            string name = ds?.Name ?? content.ContentName;
            return new MainLayerSettings(contentId, name, 0, false, false, true, slSettings);
        }
        
        public SubLayerSettings GetSettings(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Block:
                    return Blocks;
                case DataType.Quadrant:
                    return Quadrants;
                case DataType.SubArea:
                    return SubAreas;

                case DataType.StructuralElement:
                    return StructuralElements;

                case DataType.Discovery:
                    return Discoveries;

                case DataType.Field:
                    return Fields;

                case DataType.FaultsBoundary:
                    return FaultsAndBoundaries;

                case DataType.PaleoGeography:
                    return PaleoGeography;

                case DataType.Pipeline:
                    return Pipelines;

                case DataType.Licence:
                    return Licences;
                
                case DataType.ApaArea:
                    return ApaArea;

                case DataType.Surface:
                    return Surfaces;


                // Types without their own preset are grouped by GeoType: points get Point,
                // polygons get Polygon, and every other geometry gets General.
                default:
                    switch (dataType.GeoType())
                    {
                        case GeoType.Point:
                            return Point;
                        case GeoType.Polygon:
                            return Polygon;
                        default:
                            return General;
                    }
            }
        }
    }
}
