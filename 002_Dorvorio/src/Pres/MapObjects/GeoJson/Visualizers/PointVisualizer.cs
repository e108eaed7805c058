/*
 * Draws a single map point as a circle background, a sprite icon, an outline and a highlight ring,
 * all driven by one layer's settings. LayerInit moves its event subscriptions to the new layer's
 * point size, render type and line thickness watchables and applies the current size; InitParts
 * reads the point model and scales the icon. Render type changes go through SetVisualizerType,
 * which toggles the outline, writes thickness and the outline flag through material property
 * blocks and recolours the icon. Icon and outline colours come from two shared fields: the theme
 * colour set in OnSetTheme and the contrast tint set in UpdateMaterialProperties, and both paths
 * end in a colour refresh.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Visualizers
{
    /// <summary>
    /// Visualization of custom static icons and images with configurable icon material. It's the simplest
    /// visualizer, but it's designed for performance.
    ///
    /// This class and its concrete implementations provide visualization technique for specific Maping Domain point
    /// geometry implementations.
    /// </summary>
    public class PointVisualizer : MapObjectVisualizer
    {
        /// <summary>
        /// A material target always exists, because the circle part is always present.
        /// </summary>
        protected override bool HasMaterialTarget => true;

        /// <summary>
        /// Only the circle is reported as a part; the icon, outline and highlight renderers are
        /// driven directly by this class.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<MapObjectVisualizerPart> Parts => new PointObject[] {_circlePointObject};

        protected override bool SetRelativePartsPosition => false;

        /// <summary>
        /// Clamping range handed to the point scaler along with the size multiplier in
        /// SetPointSize.
        /// </summary>
        private readonly FloatRange _sizeRange = new FloatRange(0.001f, 10f);
        
        [Space, SerializeField]
        private PointObject _circlePointObject;
        [SerializeField] 
        private MeshRenderer _circleBackgroundMeshRenderer;

        [SerializeField] 
        private SpriteRenderer _iconRenderer;
        [SerializeField] 
        private MeshRenderer _outlineRenderer;
        [SerializeField] 
        private MeshRenderer _highlightRenderer;
        
        /// <summary>
        /// Set in InitParts from MapObject; UpdateMaterialProperties reads its sprite for the
        /// material texture and the icon.
        /// </summary>
        private IPointModel _point;
        private const string _textureKey = "_icon";
        private const string _isOutlineKey = "_IsOutline";

        /// <summary>
        /// Theme icon colour: the outline colour in Outline mode, and the icon's fallback when the
        /// material colour is gray.
        /// </summary>
        private Color _basicColor = Color.white;
        /// <summary>
        /// Contrast tint derived from the first material colour; it is compared before being
        /// replaced, so the outline is recoloured only when the tint changes.
        /// </summary>
        private Color _contrastColor = Color.white;

        /// <summary>
        /// Settings whose events currently call this visualizer, kept so a later LayerInit can
        /// detach them.
        /// </summary>
        private EditableSubLayerSettings _subscribedLayerSettings;

        protected override void LayerInit(SubLayer layer)
        {
            // Unsubscribe anything that could've been subscribed in a prevoius initialization.
            if (_subscribedLayerSettings != null)
            {
                // Detaching first means re-initialising with the same or another layer does not
                // leave duplicate handlers that would fire twice.
                _subscribedLayerSettings.WatchablePointSize.OnChanged -= SetPointSize;
                _subscribedLayerSettings.WatchablePolygonRenderType.OnChanged -= SetVisualizerType;
                _subscribedLayerSettings.WatchableLineThickness.OnChanged -= SetLineThickness;
            }

            // Subscribe new settings.
            layer.Settings.WatchablePointSize.OnChanged += SetPointSize;
            layer.Settings.WatchablePolygonRenderType.OnChanged += SetVisualizerType;
            layer.Settings.WatchableLineThickness.OnChanged += SetLineThickness;
            _subscribedLayerSettings = layer.Settings;

            // Apply the settings.
            _renderType = layer.Settings.PolygonRenderType;
            // The render type is only stored here, while the point size is applied at once through
            // the scaler.
            SetPointSize(layer.Settings.PointSize);
        }

        [SerializeField] private PointScaler _pointScaler;

        private PolygonRenderType _renderType;

        protected override void InitParts()
        {
            _point = MapObject as IPointModel;

            // The icon is scaled to 60% of the model's size reference; for example, a reference of
            // 2 gives a local scale of 1.2 on each axis.
            _iconRenderer.transform.localScale = Vector3.one * 0.6f *
                                                 _point.IconSizeReference;
        }

        protected override void OnSetTheme(Theme.IUiStyle style)
        {
            _basicColor = style.IconColor;
            RefreshOutlineColors();
        }

        private void SetLineThickness(float width)
        {
            // This maps the layer width onto shader thickness 0 to 0.2. For example, with a range
            // of Min 1 and Max 5 and a width of 3, (3 - 1) / 5 = 0.4, and the lerp gives 0.08.
            // Mathf.Lerp clamps its factor to 0..1.
            var normalizedValue = (width - LineObject.WidthRange.Min) / LineObject.WidthRange.Max;
            var lerpedValue = Mathf.Lerp(0f, .2f, normalizedValue);
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetFloat("_Thickness", lerpedValue);
            // In Fill mode the shader is told to ignore the thickness.
            block.SetFloat("_UseThickness", _renderType == PolygonRenderType.Fill ? 0f : 1f);
            // The outline colour is written into this same block, so thickness and colour reach
            // the outline renderer in one SetPropertyBlock call.
            RefreshOutlineColors(block);
        }

        protected void SetPointSize(Size size)
        {
            var multiplier = GetSizeMultiplier();

            // The multiplier is picked from the enum: Small 26.5, Medium 16, Large 10. The scaler
            // is re-initialised and then refreshed so the new value applies immediately.
            _pointScaler.Init(multiplier, _sizeRange);
            _pointScaler.Refresh();
            
            // An unrecognised Size value throws instead of falling back to a default.
            float GetSizeMultiplier() =>
                size switch
                {
                    Size.Small => 26.5f,
                    Size.Medium => 16f,
                    Size.Large => 10f,
                    _ => throw new ArgumentOutOfRangeException(nameof(size), size, null)
                };
        }

        private void SetVisualizerType(PolygonRenderType type)
        {
            // The type is stored first because SetLineThickness and the colour refresh both read
            // _renderType.
            _renderType = type;

            // The outline renderer is hidden for Fill and shown for any other type.
            _outlineRenderer.enabled = _renderType != PolygonRenderType.Fill;
            SetLineThickness(Layer.Settings.LineThickness);
            
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // The renderer's current block is read first, so the circle keeps its other properties
            // and only the outline flag changes.
            _circleBackgroundMeshRenderer.GetPropertyBlock(block);

            block.SetFloat(_isOutlineKey, _renderType == PolygonRenderType.Outline ? 1 : 0);
            _circleBackgroundMeshRenderer.SetPropertyBlock(block);
            
            RefreshIconColors();
        }

        protected override void UpdateMaterialProperties(MaterialProperties properties, Material material, Material contrastMaterial = null)
        {
            if (_iconRenderer == null)
            {
                // Visualizer hasn't been initialized yet. The method will be called again once initialized.
                return;
            }
            
            if (material != null)
            {
                // The material gets the point sprite's texture and an outline flag taken from the
                // layer's current render type.
                material.SetTexture(_textureKey, _point.Sprite.texture);
                var value = Layer.Settings.PolygonRenderType == PolygonRenderType.Outline ? 1f : 0f;
                material.SetFloat(_isOutlineKey, value);
            }

            properties.UpdateMaterial(material, contrastMaterial);

            _iconRenderer.sprite = _point.Sprite;
            
            // The contrast tint is derived from the first colour in the material properties.
            var contrastColor = ColorTools.GetTintedContrastColor(properties.Colors[0]);
            if (_contrastColor != contrastColor)
            {
                _contrastColor = contrastColor;
                RefreshOutlineColors();
            }

            // Reapplying the render type at the end pushes outline visibility, thickness, the
            // circle flag and the icon colour for the updated material.
            SetVisualizerType(Layer.Settings.PolygonRenderType);
        }

        private void RefreshOutlineColors(MaterialPropertyBlock outlineBlock = null)
        {
            // Without a supplied block, the renderer's current block is read so properties already
            // on it, such as _Alpha, are kept.
            if (outlineBlock == null)
            {
                outlineBlock = new MaterialPropertyBlock();
                _outlineRenderer.GetPropertyBlock(outlineBlock);
            }
            
            // In Outline mode the outline takes the theme colour; in the other modes it takes the
            // contrast tint.
            outlineBlock.SetColor("_Color", _renderType == PolygonRenderType.Outline ? _basicColor : _contrastColor);
            _outlineRenderer.SetPropertyBlock(outlineBlock);

            RefreshIconColors();
        }

        private void RefreshIconColors()
        {
            _iconRenderer.color = GetIconColor();
        }

        private Color GetIconColor()
        {
            // Without a map object, or with no highlight or fade, the colour depends on the
            // material and the render type; otherwise the highlight state decides.
            if (MapObject == null || MapObject.WatchableHighlightFadeState.Value == MapObject.HighlightFadeState.None)
            {
                var defaultColor = _material != null ? _material.GetColor("_mainColor") : Color.gray;
                
                // No material, or a material colour of exactly gray, gives the theme icon colour.
                if (defaultColor == Color.gray)
                {
                    defaultColor = _basicColor;
                }

                // The outline style shows the material or theme colour on the icon, while the fill
                // styles use the contrast tint.
                if (_renderType == PolygonRenderType.Outline)
                {
                    return defaultColor;
                }
                
                return _contrastColor;
            }
            
            // Highlight and Fade map to the base class colours; any other state throws.
            return MapObject.WatchableHighlightFadeState.Value switch
            {
                MapObject.HighlightFadeState.Highlight => HighlightColor,
                MapObject.HighlightFadeState.Fade => FadedColor,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Each state method sets the ring colour and then reapplies the render type, which
        /// recomputes the icon colour from the current highlight state.
        /// </summary>
        protected override void SetHighlightedVisualizerActive()
        {
            SetVisualizerState(HighlightColor, true);
            
            SetVisualizerType(Layer.Settings.PolygonRenderType);
        }

        protected override void SetFadedVisualizerActive()
        {
            SetVisualizerState(FadedColor, false);
            
            SetVisualizerType(Layer.Settings.PolygonRenderType);
        }

        protected override void SetDefaultVisualizerActive()
        {
            SetVisualizerState(DefaultColor, false);
            
            SetVisualizerType(Layer.Settings.PolygonRenderType);
        }

        private void SetVisualizerState(Color color, bool highlightRendererActive)
        {
            // The ring object is active only while highlighted, but its colour is written in every
            // state.
            _highlightRenderer.gameObject.SetActive(highlightRendererActive);
            
            MaterialPropertyBlock highlightMaterialPropertyBlock = new MaterialPropertyBlock();
            _highlightRenderer.GetPropertyBlock(highlightMaterialPropertyBlock);
            highlightMaterialPropertyBlock.SetColor("_Color", color);
            _highlightRenderer.SetPropertyBlock(highlightMaterialPropertyBlock);
        }

        protected override void SetSpritesOpacity(float newAlphaValue)
        {
            // Only the icon's alpha changes. The outline mesh gets the same alpha through the
            // _Alpha shader property in its property block.
            var color = _iconRenderer.color;
            color.a = newAlphaValue;
            _iconRenderer.color = color;
            
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            _outlineRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetFloat("_Alpha", newAlphaValue);
            _outlineRenderer.SetPropertyBlock(materialPropertyBlock);
        }

        /// <summary>
        /// No pooled objects are created here, so there is nothing to hand back.
        /// </summary>
        public override void ClearParts()
        {
        }
    }
}
