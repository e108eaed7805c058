/*
 * Draws one map object on the map. Subclasses supply the renderer parts and the three visual-state
 * toggles; this base class positions the parts, picks and assigns their materials, and keeps
 * shader values in step with the watchable state of the object and its layer. Init is the entry
 * point: it centres the GameObject on the object's bounds and moves event handlers from any
 * previous map object and layer to the new ones. It then runs Setup, the tint update and the label
 * setup, and finally lifts the object by its creation order. Later events such as selection,
 * hover, filters, attribute or layer-setting changes, theme and mesh rebuilds go to small handlers
 * that write shader floats on the materials or on per-renderer property blocks. Teardown detaches
 * every handler and kills the hover tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Visualizers {
    /// <summary>
    /// Everything here works on whatever Parts, ContrastParts and AdditionalParts return, and those
    /// properties are read again on each call rather than cached.
    /// </summary>
    public abstract class MapObjectVisualizer : MonoBehaviour {
        /// <summary>
        /// Type of the last properties passed to RefreshMaterial; when an unforced call brings a
        /// different type, the materials are rebuilt.
        /// </summary>
        private MaterialType _currentMaterialType;
        /// <summary>
        /// Main material assigned to every Parts entry; it is replaced on each rebuild in
        /// RefreshMaterial and is visible to subclasses.
        /// </summary>
        protected Material _material;
        /// <summary>
        /// Material for ContrastParts; it stays null when there are none, which also makes the
        /// contrast loops in SetShowHideHighlightState skip.
        /// </summary>
        private Material _contrastMaterial;

        /// <summary>
        /// Parts that get the dotted-line material and sit 0.1 above the others in Setup; empty
        /// unless a subclass overrides it.
        /// </summary>
        protected virtual IEnumerable<MapObjectVisualizerPart> AdditionalParts { get; } = Array.Empty<MapObjectVisualizerPart>();
        protected virtual IEnumerable<MapObjectVisualizerPart> ContrastParts { get; } = Array.Empty<MapObjectVisualizerPart>();

        /// <summary>
        /// Shared by all visualizers and created on first use through BoundingBoxParent.
        /// </summary>
        private static Transform             _boundingBoxParent;
        private        LineRenderer          _boundingBoxRenderer;
        private const  bool                  RenderBoundingBoxes = false;
        /// <summary>
        /// Label driven by hover, filter and layer-setting state; its GameObject is destroyed
        /// together with this visualizer.
        /// </summary>
        [SerializeField] protected MapObjectLabel _label;

        public MapObject MapObject { get; private set; }

        protected MapObjectSubLayer Layer { get; private set; }

        protected abstract bool                              HasMaterialTarget { get; }
        /// <summary>
        /// When true, Setup offsets Parts and ContrastParts by the negated horizontal position; a
        /// subclass returning false keeps its parts at the parent's origin.
        /// </summary>
        protected          virtual bool                      SetRelativePartsPosition => true;
        protected abstract IEnumerable<MapObjectVisualizerPart> Parts { get; }

        protected abstract void InitParts();

        protected abstract void SetHighlightedVisualizerActive();
        protected abstract void SetFadedVisualizerActive();
        protected abstract void SetDefaultVisualizerActive();

        protected abstract void SetSpritesOpacity(float newAlphaValue);

        public abstract void ClearParts();

        /// <summary>
        /// The first visualizer that asks creates one GameObject named BoundingBoxes at height 1;
        /// later calls reuse it.
        /// </summary>
        private static Transform BoundingBoxParent => _boundingBoxParent ?? BoundingBoxParentConstructor();
        private static Transform BoundingBoxParentConstructor() {
            _boundingBoxParent          = new GameObject("BoundingBoxes").transform;
            _boundingBoxParent.position = Vector3.up;
            return _boundingBoxParent;
        }

        /// <summary>
        /// Set by SetTheme from the current UI style; until a theme is applied they hold the
        /// default Color.
        /// </summary>
        protected Color HighlightColor { get; private set; }
        protected Color FadedColor     { get; private set; }
        protected Color DefaultColor   { get; private set; }
        /// <summary>
        /// Guards Init against running twice; FullRefresh clears it to force a rebuild.
        /// </summary>
        public  bool    IsInitialized  { get; set; }

        /// <summary>
        /// Returns this so the call can be chained; subclasses hook in through OnInitBase.
        /// </summary>
        public MapObjectVisualizer InitBase() {
            OnInitBase();
            return this;
        }

        protected virtual void OnInitBase() {
            // Call on the specific implementation of this class
        }

        private void SetThemeAction(ITheme theme) { SetTheme(theme.UiStyle); }

        /// <summary>
        /// Writes the highlight color into whichever of the two materials exist, then stores the
        /// three colors subclasses use; OnSetTheme runs last so overrides can read them.
        /// </summary>
        private void SetTheme(IUiStyle style) {
            foreach (var material in new[] { _material, _contrastMaterial }.Where(m => m != null)) {
                material.SetColor("_highlightColor",   style.UiActivePrimary);
            }

            HighlightColor = style.UiOrange;
            DefaultColor   = style.IconColor;
            // The faded color is the icon color with Alpha(.2f) applied, the same 0.2 that
            // RefreshHighlightFade writes as alpha in the Fade state.
            FadedColor     = style.IconColor.Alpha(.2f);

            OnSetTheme(style);
        }

        protected virtual void OnSetTheme(IUiStyle style) {
            // Call on the specific implementation of this class
        }
        /// <summary>
        /// Handler for the map object's mesh-data event; IsInitialized must be cleared first
        /// because Init returns at once while it is set.
        /// </summary>
        private void FullRefresh() {
                // Force an update of the geometry when the shaped on the mapobject has changed
                IsInitialized = false;
                Init(MapObject);
        }

        public void Init(MapObject mapObject) {
            // Unity's overloaded equality makes a destroyed component compare equal to null; in
            // that case the handlers are detached so the map object's events stop calling into it.
            if (this == null || gameObject == null) {
                UnsubscribeFromMapObjectEvents();
                return;
            }

            // A later Init, even with a different map object, is ignored until IsInitialized is
            // set to false, as FullRefresh does.
            if (IsInitialized) {
                return;
            }
  
            if (mapObject != null) {
                name = mapObject.Name;
                // Centres the GameObject on the bounds' center mapped onto the xz plane, then
                // resets the local height; Setup later offsets the parts relative to this
                // position.
                transform.position = mapObject.BoundingBox.BoundsWorld.center.ToVector3xz();
                transform.ResetLocalPositionY();
            }
            else {
                // With no map object, Setup still rebuilds the parts, but Setup and
                // UpdateColorsTints stop before touching any material.
                name = "-unassigned visualizer-";
            }
            

            // ----------------------------------------------------------------

            void SubscribeMapObject() {
                // The previous map object, if any, is unsubscribed first so that calling Init
                // again does not stack duplicate handlers. The previous object's layer opacity
                // handler is removed here as well.
                if (MapObject != null) {
                    MapObject.IsSelected.OnChanged                -= SetSelected;
                    MapObject.IsHovered.OnChanged                 -= SetHovered;
                    MapObject.OnMeshDataCreated                   -= FullRefresh;
                    MapObject.WatchableHighlightFadeState.OnValueChanged -= RefreshHighlightFade;
                    MapObject.ActiveAttribute.OnValueChanged      -= ForceUpdateMaterial;
                    MapObject.Layer.Settings.WatchableOpacity.OnValueChanged -= UpdateColorsTints;

                    ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged -= RefreshHighlightFade;

                    AppManagers.Singleton<AppManagers.ColorManager>.Instance.OnMappingLayerUpdated -= ColorDataModalUpdated;
                    MapObject.IsActiveByFilters.OnChanged -= SetActiveByFilters;
                }

                // The global preference and color-manager handlers are added only together with a
                // map object and removed only when one is replaced, so an Init with null leaves
                // them detached.
                if (mapObject != null) {
                    mapObject.IsSelected.OnChanged += SetSelected;
                    mapObject.IsHovered.OnChanged  += SetHovered;
                    mapObject.OnMeshDataCreated += FullRefresh;
                    mapObject.WatchableHighlightFadeState.OnValueChanged += RefreshHighlightFade;
                    mapObject.ActiveAttribute.OnValueChanged += ForceUpdateMaterial;
                    mapObject.Layer.Settings.WatchableOpacity.OnValueChanged += UpdateColorsTints;

                    ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged += RefreshHighlightFade;

                    AppManagers.Singleton<AppManagers.ColorManager>.Instance.OnMappingLayerUpdated += ColorDataModalUpdated;
                    mapObject.IsActiveByFilters.OnChanged += SetActiveByFilters;
                }

                // MapObjectInit runs before MapObject is reassigned, so an override sees the
                // previous object in MapObject and the new one in its argument.
                MapObjectInit(mapObject);

                MapObject = mapObject;
            }
            
            void SubscribeLayer(MapObjectSubLayer layer) {
                if (Layer != null) {
                    Layer.Settings.WatchableOpacity.OnValueChanged -= UpdateColorsTints;
                    Layer.Settings.WatchableSaturation.OnValueChanged -= UpdateColorsTints;
                    Layer.Settings.WatchableUseGradient.OnValueChanged -= UpdateColorsTints;
                    
                    Layer.Settings.WatchableColorAttribute.OnValueChanged -= ForceUpdateMaterial;
                }

                if (layer != null) {
                    layer.Settings.WatchableColorAttribute.OnValueChanged += ForceUpdateMaterial;
                    layer.Settings.WatchableOpacity.OnValueChanged += UpdateColorsTints;
                    layer.Settings.WatchableSaturation.OnValueChanged += UpdateColorsTints;
                    layer.Settings.WatchableUseGradient.OnValueChanged += UpdateColorsTints;
                }
                
                // Like MapObjectInit, LayerInit runs while the Layer property still holds the old
                // layer and the new one is only in its argument.
                LayerInit(layer);
                
                Layer = layer;
            }

            SubscribeMapObject();
            // The cast yields null when the map object's layer is not a MapObjectSubLayer, so no
            // layer-setting handlers are attached and Layer becomes null.
            SubscribeLayer(mapObject?.Layer as MapObjectSubLayer);

            // Setup has to come after both subscriptions because ForceUpdateMaterial and
            // RefreshHighlightFade read the new MapObject and Layer.
            Setup();
            UpdateColorsTints();
            // The label receives the position from before the creation-order lift below.
            SetLabel(mapObject);

            IsInitialized = true;
            
            if (mapObject != null) {
                // This places later-created objects higher: a CreationOrder of 250 raises the
                // object by 250 / 100000 = 0.0025.
                var offset = mapObject.CreationOrder / 100000f;
                transform.position = transform.position + new Vector3(0, offset, 0);
            }
        }

        /// <summary>
        /// Called with a mapping name from the color manager; the material is rebuilt only when
        /// that name equals the color manager's name for this layer's active attribute, so updates
        /// for other mappings are ignored.
        /// </summary>
        void ColorDataModalUpdated(string newName) {
            if (string.Equals(AppManagers.Singleton<AppManagers.ColorManager>.Instance.ColorAttributeName(Layer.ColorableAttribute.ActiveAttribute.ValueName), newName)) {
                ForceUpdateMaterial();
            }
        }

        protected virtual void MapObjectInit(MapObject mapObject) {
            // Call on the specific implementation of this class
        }

        protected virtual void LayerInit(SubLayer layer) {
            // Call on the specific implementation of this class
        }

        /// <summary>
        /// Rebuilds the parts from scratch, then positions them and, when a map object is set,
        /// applies the materials and the highlight/fade state. Without a material target it stops
        /// right after the rebuild.
        /// </summary>
        protected void Setup() {
            ClearParts();
            InitParts();

            if (!HasMaterialTarget) {
                return;
            }

            if (Parts != null) {
                foreach (var part in Parts.Union(ContrastParts)) {
                    // Negating the parent's horizontal position cancels it, so a parent at (5, 0,
                    // 3) gives the part local (-5, 0, -3). With no parent rotation or scale, the
                    // part then sits at the world origin horizontally. Union also drops a part
                    // listed in both sets.
                    part.transform.localPosition = SetRelativePartsPosition ? -transform.position.SetY(0f) : Vector3.zero;
                }
            }

            if (AdditionalParts != null) {
                foreach (var part in AdditionalParts) {
                    // SetY(-0.1f) followed by negation puts these parts 0.1 above the others: a
                    // parent at (5, 0, 3) gives local (-5, 0.1, -3).
                    part.transform.localPosition = -transform.position.SetY(-0.1f);
                }
            }
            
            if (MapObject == null) {
                return;
            }

            ForceUpdateMaterial();
            RefreshHighlightFade();
        }

        /// <summary>
        /// Forced rebuild; used by Setup and as the handler for attribute and color-attribute
        /// changes.
        /// </summary>
        protected void ForceUpdateMaterial() {
            UpdateMaterial(true);
        }
        
        private void UpdateMaterial() {
            UpdateMaterial(false);
        }
        private void UpdateMaterial(bool force) {
            
            var layer = Layer;
            
            // With no colorable attributes and a data type other than Images, a two-gray Solid
            // material is used; otherwise the layer's colorable attribute computes the properties
            // for this map object.
            if(MapObject.ColorableAttributeDict.Count == 0 && Layer.DataType != DataType.Images) {
                RefreshMaterial(new MaterialProperties(new Color[2] {Color.gray, Color.gray}, MaterialType.Solid), force);
                return;
            }
            
            var materialProperties = layer?.ColorableAttribute.GetMaterialProperties(MapObject);

            RefreshMaterial(materialProperties, force);
        }

        /// <summary>
        /// A rebuild creates new materials and assigns them to the parts; otherwise only the
        /// properties and tints of the current materials are updated.
        /// </summary>
        private void RefreshMaterial(MaterialProperties properties, bool force) {
            if (!HasMaterialTarget) {
                return;
            }

            // Point data always renders as Icon, whatever type the attribute chose, and keeps the
            // attribute's colors.
            if (Layer.DataType.GeoType() == GeoType.Point) {
                properties = new MaterialProperties(properties.Colors, MaterialType.Icon);
            }

            // Example: going from Solid to Icon rebuilds even when not forced, while Solid
            // followed by Solid rebuilds only when forced. The type is recorded before rebuilding
            // so the next call compares against it.
            var materialDirty = force || _currentMaterialType != properties.Type;
            _currentMaterialType = properties.Type;

            if (materialDirty) {
                var layer = Layer;
                var guid  = Layer.ContentId;
                if (layer != null) {
                    // With an active attribute name, the material is fetched for this map object's
                    // attribute value under the layer's content id; otherwise an empty value is
                    // used.
                    _material = layer.ColorableAttribute?.ActiveAttribute.ValueName != null
                        ? properties.GetMaterial(guid, layer?.ColorableAttribute?.GetActiveAttributeValueForMapObject(MapObject))
                        : properties.GetMaterial(guid, "");
                }
                else {
                    _material = properties.GetMaterial(guid, "");
                }

                // The contrast material exists only when ContrastParts has items: a circle for
                // points, otherwise a highlightable unlit material tinted from the first property
                // color.
                if (Layer.DataType.GeoType() == GeoType.Point) {
                    _contrastMaterial = ContrastParts.HasAny()
                        ? MaterialFactory.UnlitCircle(guid, layer?.ColorableAttribute?.ActiveAttribute.ValueName)
                        : null;
                }
                else {
                    _contrastMaterial = ContrastParts.HasAny()
                        ? MaterialFactory.UnlitHighlightable(properties.Colors.FirstOrDefault().GetTintedContrastColor(), guid, layer?.ColorableAttribute?.ActiveAttribute.ValueName)
                        : null;
                }

                Material additionalMaterial = null;
                if(AdditionalParts != null && AdditionalParts.Any())
                    additionalMaterial = MaterialFactory.UnlitDottedLine(guid, layer?.ColorableAttribute?.ActiveAttribute.ValueName);
                
                // Assigning first matters because SetTheme then writes _highlightColor into
                // whatever _material and _contrastMaterial now hold, so fresh materials get the
                // theme color.
                AssignMaterial(_material, _contrastMaterial, additionalMaterial);

                SetTheme(ApplicationSettings.Theme.UiStyle);
            }

            if (_material == null) {
                print("material is null");
            }
            
            // Runs on every call, rebuilt or not. The tints are reapplied afterwards so the
            // saturation, gradient flag and alpha land on the current materials.
            UpdateMaterialProperties(properties, _material, _contrastMaterial);
            UpdateColorsTints();
        }

        /// <summary>
        /// Every Parts entry gets the main material; the contrast and additional sets are touched
        /// only when their material is a live Unity object. The method ends by reapplying the hover
        /// state to the renderers.
        /// </summary>
        protected void AssignMaterial(Material material, Material contrastMaterial = null, Material additionalMaterial = null) {
            foreach (var part in Parts) {
                part.AssignMaterial(material);
            }

            if (contrastMaterial) {
                foreach (var part in ContrastParts) {
                    part.AssignMaterial(contrastMaterial);
                }
            }
            
            if (additionalMaterial) {
                foreach (var part in AdditionalParts) {
                    part.AssignMaterial(additionalMaterial);
                }
            }

            RefreshHovered();
        }

        /// <summary>
        /// Subclasses may override this to write extra properties; the default passes both
        /// materials to the properties object.
        /// </summary>
        protected virtual void UpdateMaterialProperties(MaterialProperties properties, Material material, Material contrastMaterial) {
            properties.UpdateMaterial(material, contrastMaterial);
        }

        /// <summary>
        /// Pushes the layer's saturation, gradient flag and opacity into the main and contrast
        /// materials; icon materials also pass the opacity to the sprites. Does nothing without a
        /// map object or material target.
        /// </summary>
        void UpdateColorsTints() {
            if (MapObject == null || !HasMaterialTarget) {
                return;
            }
            var layerSettings = Layer.Settings;
            var saturation = layerSettings.Saturation;
            var useGradient = layerSettings.UseGradient;
            var opacity = layerSettings.Opacity;
            // Opacity is remapped from FloatRange.One into the range 0.1 to 1 before it is written
            // as alpha.
            var clampedOpacity = MathHelper.RemapValue(FloatRange.One, new FloatRange(0.1f, 1f), opacity);

            void SetMaterial(Material mat) {
                if (mat == null) return;
                
                mat.SetFloat(SaturationKey, saturation);
                mat.SetFloat(UseGradientKey, useGradient ? 1 : 0);
                mat.SetFloat(AlphaKey, clampedOpacity);
            }

            SetMaterial(_material);
            SetMaterial(_contrastMaterial);

            if (_currentMaterialType == MaterialType.Icon) SetSpritesOpacity(clampedOpacity);
        }

        /// <summary>
        /// Shader property names written through SetFloat on materials and through per-renderer
        /// property blocks.
        /// </summary>
        const string HoveredKey = "_isHovered";
        const string SelectedKey = "_isSelected";
        const string SaturationKey = "_saturation";
        const string AlphaKey = "_alpha";
        const string UseGradientKey = "_useGradient";

        /// <summary>
        /// Alpha goes into each part's property block rather than into the material itself;
        /// resetMaterial is passed through to the part.
        /// </summary>
        private void SetShowHideHighlightState(float alpha, bool resetMaterial) {
            foreach (var part in Parts) {
                part.UpdateMaterialPropertyBlock(resetMaterial, AlphaKey, alpha);
            }

            if (_contrastMaterial != null) {
                foreach (var part in ContrastParts) {
                    part.UpdateMaterialPropertyBlock(resetMaterial, AlphaKey, alpha);
                }
            }
        }
        
        /// <summary>
        /// At most one hover animation runs per visualizer: SetHovered kills the running one before
        /// starting another, and teardown kills it too.
        /// </summary>
        private Tween _hoverTween;

        private void RefreshHovered() {
            SetHovered(MapObject.IsHovered);
        }
        
        /// <summary>
        /// Updates the label's hover flag and layer first, then animates HoveredKey on each part
        /// renderer that exists.
        /// </summary>
        private void SetHovered(bool isHovered) {
            void SetMaterialPropertyBlock(Material mat) {
                if (mat == null) return;
                if (Parts == null || !Parts.Any()) return;
                

                MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();

                // Hover rises to 1 over 0.1 s and falls back to 0 over 0.4 s.
                float targetValue = isHovered ? 1f : 0f;
                float duration = isHovered ? 0.1f : 0.4f;
                var validRenderers = Parts.Where(part => part.Renderer != null).Select(part => part.Renderer).ToList();

                if (!validRenderers.Any()) return;
                
                float initialValue = 0f;
                // The tween starts from the value on the first valid renderer, so a fade that is
                // cut off continues from where it stopped instead of jumping.
                validRenderers[0].GetPropertyBlock(_propertyBlock);
                initialValue = _propertyBlock.GetFloat(HoveredKey);
                
                _hoverTween?.Kill();
                
                _hoverTween = DOTween.To(() => initialValue, value =>
                {
                    foreach (var renderer in validRenderers) {
                        // Each block is read before it is written, so values already set on that
                        // renderer, such as alpha and selection, are kept.
                        renderer.GetPropertyBlock(_propertyBlock);
                        _propertyBlock.SetFloat(HoveredKey, value);
                        renderer.SetPropertyBlock(_propertyBlock);
                    }
                }, targetValue, duration);
            }

            
            _label.IsMapObjectHovered.Value = isHovered;
            RefreshLabel();

            SetMaterialPropertyBlock(_material);
            SetMaterialPropertyBlock(_contrastMaterial);
        }

        /// <summary>
        /// Filter state only affects the label, whose layer is then re-evaluated.
        /// </summary>
        private void SetActiveByFilters(bool isActive) {
            _label.IsMapObjectActiveByFilter.Value = isActive;
            RefreshLabel();        
        }

        /// <summary>
        /// Selection writes SelectedKey at once on each part renderer, with no animation.
        /// </summary>
        private void SetSelected(bool isSelected) {
            void SetMaterialPropertyBlock(Material mat) {
                if (mat == null) return;
                if (Parts == null || !Parts.Any()) return;

                MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();
                float                 targetValue    = isSelected ? 1f : 0f;

                foreach (var part in Parts) {
                    if (part.Renderer == null) continue;
                    part.Renderer.GetPropertyBlock(_propertyBlock);
                    _propertyBlock.SetFloat(SelectedKey, targetValue);
                    part.Renderer.SetPropertyBlock(_propertyBlock);
                }
            }

            SetMaterialPropertyBlock(_material);
            SetMaterialPropertyBlock(_contrastMaterial);
        }

        private void SetLabel(MapObject mapObject) {
            if (_label != null) {
                _label.SetLabel(mapObject, transform.position, ViewType.Map);
            }
        }

        /// <summary>
        /// With the preference on, the map object's state picks the visual: Highlight keeps alpha
        /// at 1, Fade lowers it to 0.2 on both part sets, and None or any other value resets the
        /// property blocks and shows the default visual. With the preference off, the state is
        /// ignored and the default visual is shown.
        /// </summary>
        protected void RefreshHighlightFade() {
            if (ApplicationSettings.UserPreferences.HighlightFadeMapObjects) {
                switch (MapObject.WatchableHighlightFadeState.Value) {
                    case MapObject.HighlightFadeState.Highlight:
                        SetHighlightedVisualizerActive();
                        SetShowHideHighlightState(1f, false);
                        break;
                    case MapObject.HighlightFadeState.Fade:
                        SetFadedVisualizerActive();
                        SetShowHideHighlightState(.2f, false);
                        break;
                    case MapObject.HighlightFadeState.None:
                    default:
                        SetShowHideHighlightState(1f, true);
                        SetDefaultVisualizerActive();
                        break;
                }
                // Both branches ask the map object to refresh its visualization; with the
                // preference off this happens before the reset.
                MapObject.RefreshVisualization();
            }
            else {
                MapObject.RefreshVisualization();
                SetShowHideHighlightState(1f, true);
                SetDefaultVisualizerActive();
            }
        }

        /// <summary>
        /// Draws the map object's world bounds as a closed white rectangle on a line renderer taken
        /// from VisualizerFactory under the shared parent.
        /// </summary>
        private void SetupBoundingBoxRenderer() {
            _boundingBoxRenderer = VisualizerFactory.GetLineRenderer(BoundingBoxParent);

            if (_boundingBoxRenderer.material == null) _boundingBoxRenderer.material = MaterialFactory.UnlitColor(Color.white);
            else _boundingBoxRenderer.SetColor(Color.white);

            _boundingBoxRenderer.loop = true;

            _boundingBoxRenderer.EnsureComponent<LineRendererScaler>().enabled = true;

            Vector2 bbMin = MapObject.BoundingBox.BoundsWorld.min;
            Vector2 bbMax = MapObject.BoundingBox.BoundsWorld.max;
            // Corners go min, (min.x, max.y), max, (max.x, min.y); loop = true joins the fourth
            // corner back to the first.
            _boundingBoxRenderer.SetPoints(new Vector2[] {
                bbMin,
                new Vector2(bbMin.x, bbMax.y),
                bbMax,
                new Vector2(bbMax.x, bbMin.y)
            });
        }

        /// <summary>
        /// Moves the label's hierarchy to layer 17 when the layer and its label settings are
        /// enabled, the label is visible by map object and camera, and it is either visible by the
        /// tile grid or hovered. In any other case under an enabled layer it moves to 16. With no
        /// layer, or a disabled one, nothing changes.
        /// </summary>
        public void RefreshLabel() {
            // Setting a GameObject's layer does not change its children, so each descendant is set
            // explicitly.
            void SetLayerRecursively(GameObject gameObject, int layer) {
                gameObject.layer = layer;
                foreach (Transform child in gameObject.transform) {
                    SetLayerRecursively(child.gameObject, layer);
                }
            }

            if (this == null || gameObject == null) return;

            var mapObjectLayer = Layer;
            if (mapObjectLayer != null && mapObjectLayer.IsEnabled) {
                if (Layer.Settings.LabelSettings.IsEnabled && _label.IsVisibleByMapObject() && _label.IsVisibleByCamera()) {
                    if (_label.IsVisibleByTileGrid || _label.IsMapObjectHovered) {
                        // Skipped when this visualizer's own GameObject is already on layer 17.
                        if (gameObject.layer == 17) return;
                        SetLayerRecursively(_label.gameObject, 17);
                        return;
                    }
                }

                if (gameObject.layer != 16) {
                    SetLayerRecursively(_label.gameObject, 16);
                }
            }
        }

        /// <summary>
        /// Theme changes are received only while the component is enabled; OnDisable removes the
        /// handler.
        /// </summary>
        private void OnEnable() {
            ApplicationSettings.OnSetTheme += SetThemeAction;
        }

        [UsedImplicitly]
        private void OnDisable() {
            // The bounding box renderer is handed back to VisualizerFactory whenever the
            // visualizer is disabled.
            if (_boundingBoxRenderer) {
                VisualizerFactory.ReturnLineRenderer(_boundingBoxRenderer);
                _boundingBoxRenderer = null;
            }

            ApplicationSettings.OnSetTheme -= SetThemeAction;
        }

        [UsedImplicitly]
        private void OnDestroy() {
            // While the application is exiting, all of this cleanup is skipped.
            if (MainSceneInit.IsExitingApplication) return;
            UnsubscribeFromMapObjectEvents();

            ApplicationSettings.OnSetTheme -= SetThemeAction;

            MapObject        = null;
            Layer = null;

            _material         = null;
            _contrastMaterial = null;

            if (_label != null) {
                // The label's whole GameObject is destroyed along with this visualizer.
                Destroy(_label.gameObject);
                _label = null;
            }
        }
        
        /// <summary>
        /// Detaches every handler Init added, kills the hover tween and returns the bounding box
        /// renderer to the factory. The layer opacity handler that Init adds on the map object's
        /// layer is removed as well.
        /// </summary>
        private void UnsubscribeFromMapObjectEvents() {
            if (MapObject != null) {
                MapObject.IsSelected.OnChanged -= SetSelected;
                MapObject.IsHovered.OnChanged -= SetHovered;
                MapObject.OnMeshDataCreated -= FullRefresh;
                MapObject.WatchableHighlightFadeState.OnValueChanged -= RefreshHighlightFade;
                MapObject.ActiveAttribute.OnValueChanged -= ForceUpdateMaterial;
                MapObject.Layer.Settings.WatchableOpacity.OnValueChanged -= UpdateColorsTints;
                MapObject.IsActiveByFilters.OnChanged -= SetActiveByFilters;
            }

            if (Layer != null) {
                Layer.Settings.WatchableOpacity.OnValueChanged -= UpdateColorsTints;
                Layer.Settings.WatchableSaturation.OnValueChanged -= UpdateColorsTints;
                Layer.Settings.WatchableUseGradient.OnValueChanged -= UpdateColorsTints;
                Layer.Settings.WatchableColorAttribute.OnValueChanged -= ForceUpdateMaterial;
            }

            // These two handlers are removed whether or not they were added; removing a delegate
            // that is not attached has no effect.
            ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged -= RefreshHighlightFade;

            AppManagers.Singleton<AppManagers.ColorManager>.Instance.OnMappingLayerUpdated -= ColorDataModalUpdated;

            // Clean up tweens
            _hoverTween?.Kill();
            _hoverTween = null;

            // Clean up bounding box
            if (_boundingBoxRenderer != null) {
                VisualizerFactory.ReturnLineRenderer(_boundingBoxRenderer);
                _boundingBoxRenderer = null;
            }
        }
    }
}
