/*
 * Serializable value holder for one sub-layer's settings. It has a copy constructor that takes
 * every value from another ISubLayerSettings except the order index, which the caller supplies.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Layers;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
    [Serializable]
    public class SubLayerSettings : ISubLayerSettings
    {
        public Guid ContentId { get; set; }
        public DataType DataType { get; set; }
        public string Name { get; set; }
        public int OrderIndex { get; set; }
        public bool IsEnabled { get; set; }
        public FloatRange ZoomRange { get; set; }
        public bool TintEnabled { get; set; }
        public float Opacity { get; set; }
        public float Saturation { get; set; }
        public bool UseGradient { get; set; }
        public bool UseClusters { get; set; }
        public Size PointSize { get; set; }
        public float PointSizeFloat { get; set; }
        public PolygonRenderType PolygonRenderType { get; set; }
        public float LineThickness { get; set; }
        public ParamValue ActiveColorAttribute { get; set; }
        public string ColorAttribute { get; set; }
        public ILabelSettings LabelSettings { get; set; }

        /// <summary>
        /// Leaves every property at its default, so the caller must set the values it needs
        /// afterwards.
        /// </summary>
        public SubLayerSettings()
        {
        }

        /// <summary>
        /// The copy takes subLayerOrderIndex instead of the source's OrderIndex, and receives the
        /// same LabelSettings object rather than a duplicate.
        /// </summary>
        public SubLayerSettings(ISubLayerSettings copy, int subLayerOrderIndex) : this(copy.ContentId, copy.DataType,
            copy.Name, subLayerOrderIndex, copy.IsEnabled, copy.UseClusters, copy.PointSize, copy.PointSizeFloat,
            copy.LabelSettings, copy.ZoomRange, copy.Opacity, copy.Saturation, copy.UseGradient, copy.ActiveColorAttribute)
        {
            // These are not constructor parameters, so they are copied here.
            PolygonRenderType = copy.PolygonRenderType;
            LineThickness = copy.LineThickness;
            TintEnabled = copy.TintEnabled;
        }

        /// <summary>
        /// Sets fourteen of the eighteen properties; PolygonRenderType, LineThickness, TintEnabled
        /// and ColorAttribute keep their defaults unless set afterwards.
        /// </summary>
        public SubLayerSettings(Guid id, DataType dataType, string name, int orderIndex, bool isEnabled, bool useClusters, Size pointSize,
            float pointSizeFloat, ILabelSettings labelSettings, FloatRange zoomRange, float opacity,
            float saturation, bool useGradient, ParamValue attribute)
        {
            ContentId = id;
            DataType = dataType;
            Name = name;
            OrderIndex = orderIndex;
            IsEnabled = isEnabled;
            UseClusters = useClusters;
            PointSize = pointSize;
            PointSizeFloat = pointSizeFloat;
            ZoomRange = zoomRange;
            Opacity = opacity;
            Saturation = saturation;
            UseGradient = useGradient;
            ActiveColorAttribute = attribute;
            LabelSettings = labelSettings;
        }
    }
}
