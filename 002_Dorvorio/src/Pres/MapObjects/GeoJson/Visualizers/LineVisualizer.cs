/*
 * Draws a line-type map object as one pooled line object per point array in its line data, and
 * keeps their width in step with the layer's editable line-thickness setting. MapObjectInit binds
 * the thickness-change handler to the new object's layer settings. InitParts builds the parts from
 * the model, and ClearParts hands them back to the factory. The highlight, fade, default and
 * opacity hooks do nothing for lines.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using UnityEngine;
using VisualizerFactory = Dorvorio.Pres.Factories.VisualizerFactory;

namespace Dorvorio.Pres.MapObjects.GeoJson.Visualizers
{
    public class LineVisualizer : MapObjectVisualizer
    {
        private readonly List<LineObject> _activeParts = new List<LineObject>();
        [SerializeField] private ObjectSizeScaler _spriteScaler;
        private EditableSubLayerSettings _layerSettings;
        private ILineModel _line;

        protected override bool HasMaterialTarget => _activeParts.Count > 0;
        protected override IEnumerable<MapObjectVisualizerPart> Parts => _activeParts;
        private Material _savedMaterial;
        List<LineRenderer> _lineRenderer = new List<LineRenderer>();

        protected override void MapObjectInit(MapObject mapObject)
        {
            EditableSubLayerSettings layerSettings = mapObject.Layer.Settings;
            
            // Unsubscribing from the previous settings first means that, once the visualizer is
            // initialised for another map object, thickness changes on the old layer no longer
            // resize these lines.
            if (_layerSettings != null)
            {
                _layerSettings.WatchableLineThickness.OnChanged -= SetLineThickness;
            }
            _layerSettings = layerSettings;
            layerSettings.WatchableLineThickness.OnChanged += SetLineThickness;
        }

        protected override void InitParts()
        {
            // The map object is expected to implement ILineModel. Each entry of LineData becomes
            // its own line object, initialised with the layer's current thickness and the model's
            // loop flag.
            _line = MapObject as ILineModel;
            for (int i = 0; i < _line.LineData.Length; i++)
            {
                LineObject lineObject = VisualizerFactory.GetLineObject(transform);
                lineObject.Init(MapObject.Layer.Settings.LineThickness, _line.LoopLine);
                lineObject.SetPoints(_line.LineData[i]);
                _activeParts.Add(lineObject);
                _lineRenderer.Add(lineObject.gameObject.GetComponent<LineRenderer>());
            }
        }

        /// <summary>
        /// Called by the layer's thickness watchable. It sets the new width on every active part;
        /// parts created later take the thickness in InitParts instead.
        /// </summary>
        private void SetLineThickness(float width)
        {
            foreach (LineObject line in _activeParts)
            {
                line.Width = width;
            }
        }

        protected override void SetHighlightedVisualizerActive(){ }
        protected override void SetFadedVisualizerActive() {}
        protected override void SetDefaultVisualizerActive(){}
        protected override void SetSpritesOpacity(float newAlphaValue) { }

        /// <summary>
        /// Each line object goes back to the factory before the list is emptied, so
        /// HasMaterialTarget reads false afterwards.
        /// </summary>
        public override void ClearParts()
        {
            foreach (LineObject lineObject in _activeParts)
            {
                VisualizerFactory.ReturnLineObject(lineObject);
            }

            _activeParts.Clear();
        }
    }
}
