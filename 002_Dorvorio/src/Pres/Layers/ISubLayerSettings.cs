/*
 * Exposes the read-only display settings of one content sublayer: identity, order, visibility,
 * zoom range, labels, clustering, point and line sizing, polygon mode, tint, opacity, saturation
 * and colouring.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.Assertions;

namespace Dorvorio.Pres.Layers
{
    public interface ISubLayerSettings
    {
        Guid ContentId { get; }
        DataType DataType { get; }
        string Name { get; }
        int OrderIndex { get; }
        bool IsEnabled { get; }
        FloatRange ZoomRange { get; }
        ILabelSettings LabelSettings { get; }
        bool UseClusters { get; }
        /// <summary>
        /// Point size is offered both as a Size value and as a float.
        /// </summary>
        Size PointSize { get; }
        float PointSizeFloat { get; }
        PolygonRenderType PolygonRenderType { get; }
        float LineThickness { get; }
        bool TintEnabled { get; }
        float Opacity { get; }
        float Saturation { get; }
        bool UseGradient { get; }
        ParamValue ActiveColorAttribute { get; }
    }
}
