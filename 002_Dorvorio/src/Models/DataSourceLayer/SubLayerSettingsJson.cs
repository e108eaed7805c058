/*
 * Serializable forms of sublayer data. ParamValue names a value with optional string parameters.
 * SubLayerDto carries a sublayer's description, data sets and content ids and converts to the core
 * SubLayer. SubLayerSettingsJson flattens a sublayer's display settings into primitive fields:
 * enums become names or ints, ranges become min and max floats, and label settings nest in
 * LabelSettingsJson. Each ToNiceObject call rebuilds the matching runtime settings, casting the
 * ints back to enums and parsing the names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.MonoBehaviours.Map.Content;

namespace Dorvorio.Models.DataSourceLayer
{
    [Serializable]
    public struct ParamValue
    {
        public string ValueName;
        public string[] Parameters;

        /// <summary>
        /// Uses an empty array so that Parameters is never null from this overload.
        /// </summary>
        public ParamValue(string valueName) : this(valueName, Array.Empty<string>())
        {
        }

        public ParamValue(string valueName, params string[] parameters)
        {
            ValueName = valueName;
            Parameters = parameters;
        }

        /// <summary>
        /// True when ValueName is null, empty or whitespace, whatever Parameters holds.
        /// </summary>
        public bool IsEmpty()
        {
  return Sirenix.Utilities.StringExtensions.IsNullOrWhitespace(ValueName);
        }
    }

    public class SubLayerDto
    {
        public Guid ContentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DataTypeInfoDto DataTypeInfoDto { get; set; }
        public DataSetInfoDto[] SetInfos { get; set; }
        public int NumberOfObjects { get; set; }
        public List<Guid> LayerContent { get; }

        public SubLayerDto(Guid contentId, string name, string description, DataTypeInfoDto dataTypeInfoDto,
            DataSetInfoDto[] sourceInfo, List<Guid> layerContent)
        {
            ContentId = contentId;
            Name = name;
            Description = description;
            DataTypeInfoDto = dataTypeInfoDto;
            SetInfos = sourceInfo;
            LayerContent = layerContent;
            // Counted once at construction, so NumberOfObjects does not follow later changes to
            // LayerContent; layerContent must be non-null.
            NumberOfObjects = LayerContent.Count;
        }

        public Dorvorio.Core.DataLayer.SubLayer ToObject()
        {
            // A null SetInfos becomes an empty array, but DataTypeInfoDto must be set. The content
            // list is passed on as the same instance.
            return new Dorvorio.Core.DataLayer.SubLayer(ContentId, Name, Description, DataTypeInfoDto.ToObject(),
                SetInfos?.Select(i => i.ToObject()).ToArray() ?? Array.Empty<Dorvorio.Core.DataLayer.DataSetInfo>(),
                LayerContent);
        }
    }

    public class SubLayerSettingsJson : ISerializable<ISubLayerSettings>
    {
        public string ContentId;
        public string Id;
        public string DataType;
        public string Name;
        public int OrderIndex;
        public bool IsEnabled;

        public float LayerZoomRangeMin;
        public float LayerZoomRangeMax;
        public float Opacity;
        public float Saturation;
        public bool UseGradient;
        public bool UseClusters;
        public int PointSize;
        public float PointSizeFloat;
        public string PolygonRenderType;
        public float LineThickness;
        public ParamValue Attribute;
        public LabelSettingsJson LabelSettings;

        /// <summary>
        /// sublayerOrder replaces the source's own order, so the caller's position decides
        /// OrderIndex.
        /// </summary>
        public SubLayerSettingsJson(ISubLayerSettings source, int sublayerOrder)
        {
            if (source == null)
            {
                // A null source gives default values everywhere but still a non-null LabelSettings
                // object.
                LabelSettings = new LabelSettingsJson();
                return;
            }

            ContentId = source.ContentId.ToString();
            DataType = source.DataType.ToString();
            Name = source.Name;
            OrderIndex = sublayerOrder;
            IsEnabled = source.IsEnabled;
            UseClusters = source.UseClusters;
            // Stored as an int; ToNiceObject casts it back to Size.
            PointSize = (int)source.PointSize;
            PointSizeFloat = source.PointSizeFloat;
            PolygonRenderType = source.PolygonRenderType.ToString();
            LineThickness = source.LineThickness;

            LayerZoomRangeMin = source.ZoomRange.From;
            LayerZoomRangeMax = source.ZoomRange.To;
            Opacity = source.Opacity;
            Saturation = source.Saturation;
            UseGradient = source.UseGradient;

            // ParamValue is a struct, so the active color attribute is copied by value, though its
            // Parameters array is still shared.
            Attribute = source.ActiveColorAttribute;

            LabelSettings = new LabelSettingsJson()
            {
                IsEnabled = source.LabelSettings.IsEnabled,
                ZoomRangeMin = source.LabelSettings.ZoomRange.From,
                ZoomRangeMax = source.LabelSettings.ZoomRange.To,
                Size = (int)source.LabelSettings.Size,
                PivotAlignment = (int)source.LabelSettings.PivotAlignment,
                Offset = new Vector2Json(source.LabelSettings.Offset)
            };
        }

        public ISubLayerSettings ToNiceObject()
        {
            // ContentId wins over Id; Id is read only when ContentId is null, and the constructor
            // never writes Id. Whichever one is chosen must parse as a Guid.
            var id = string.Empty;
            if (Id != null)
                id = Id;

            if (ContentId != null)
                id = ContentId;

            // PolygonRenderType is parsed by name, with Fill passed as the default.
            return new SubLayerSettings(Guid.Parse(id), DataTypeExtensions.Parse(DataType), Name, OrderIndex,
                    IsEnabled, UseClusters, (Size)PointSize, PointSizeFloat, LabelSettings?.ToNiceObject(),
                    new FloatRange(LayerZoomRangeMin, LayerZoomRangeMax), Opacity, Saturation, UseGradient, Attribute)
                { PolygonRenderType = EnumExtensions.ParseEnum<Dorvorio.Pres.Factories.PolygonRenderType>(PolygonRenderType, Dorvorio.Pres.Factories.PolygonRenderType.Fill), LineThickness = LineThickness };
        }
    }

    public class LabelSettingsJson : ISerializable<ILabelSettings>
    {
        public bool IsEnabled;
        public float ZoomRangeMin;
        public float ZoomRangeMax;
        public int Size;
        public int PivotAlignment;
        public Vector2Json Offset;

        public ILabelSettings ToNiceObject()
        {
            // Size and PivotAlignment are cast straight from ints, so values stored by the
            // SubLayerSettingsJson constructor map back to the same enum members.
            return new Dorvorio.Pres.MonoBehaviours.Map.Content.LabelSettings(IsEnabled,
                new FloatRange(ZoomRangeMin, ZoomRangeMax), (Size)Size, (CornerAlignment)PivotAlignment,
                Offset.ToNiceObject());
        }
    }
}
