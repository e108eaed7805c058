/*
 * Keeps map ruler tools organised as layers and gives map panning a decaying inertia.
 * ToolsMainLayer subscribes to ToolsManager's add and remove events and sends linear and radius
 * rulers to their own sublayers, while polygon tools are left out. After every change it
 * recomputes the HasDrawData flags from the manager's full tool list. ToolObject parents a tool's
 * game object under its sublayer's transform, follows that layer's visibility and deletion events,
 * and builds a GeoJSON feature from its own geometry. Inertia turns the last drag into a
 * world-space velocity that fades to zero over a set time while Update is called each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Geometry;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using DataType = Dorvorio.Shared.Models.Internal.DataManagement.DataType;

namespace Dorvorio.Pres.Layers
{
    public class ToolsMainLayer : MainLayer
    {
        public const string PolygonLayerName = "Custom polygons";
        public const string PolygonSubLayerName = "Polygons";
        
        public ToolsSubLayer LinearRulersLayer { get; }
        public ToolsSubLayer RadiusRulersLayer { get; }
        
        public override LayerType Type => LayerType.Tools;

        private ToolsManager _tools;
        
        /// <summary>
        /// Both sublayers are built and registered before the event subscriptions, because AddTool
        /// and RefreshHasContent read them. Content flags are computed now and again on the next
        /// frame, and the override-inactive state is refreshed afterwards so it reads the updated
        /// HasDrawData.
        /// </summary>
        public ToolsMainLayer( Guid layerId, string name, EditableMainLayerSettings settings, IContent content) : base(layerId, name, settings, content)
        {
            _tools = ToolsManager.Instance;
            
            LinearRulersLayer = new ToolsSubLayer("Rulers", Guid.NewGuid(), this, ToolType.LinearRuler, DataType.None);
            RadiusRulersLayer = new ToolsSubLayer("Radius rulers", Guid.NewGuid(), this, ToolType.RadiusRuler, DataType.None);

            RegisterAddedLayer(LinearRulersLayer);
            RegisterAddedLayer(RadiusRulersLayer);
            
            _tools.OnToolAdded += AddTool;
            _tools.OnToolRemoved += RemoveTool;
            
            RefreshHasContent();
            InputHandler.Instance.CallNextFrame(RefreshHasContent);
            RefreshIsOverrideInactive();
        }

        private void AddTool(ToolObject tool)
        {
            // Polygon tools belong to the custom polygons content, not to a sublayer here.
            if (tool.ToolType != ToolType.Polygon)
                GetTargetLayer(tool.ToolType).AddTool(tool);
            // The flags are counted from ToolsManager.ToolObjects rather than from the sublayer
            // lists, so they follow the manager's view of which tools exist.
            RefreshHasContent();
        }

        private void RemoveTool(ToolObject tool)
        {
            if (tool.ToolType != ToolType.Polygon)
                GetTargetLayer(tool.ToolType).RemoveTool(tool); 
            // List removal takes out only the first matching entry, and does nothing if the tool
            // was never added.
            RefreshHasContent();
        }

        /// <summary>
        /// Only ruler types map to a sublayer; polygon and any other type throw.
        /// </summary>
        private ToolsSubLayer GetTargetLayer(ToolType toolType) =>
            toolType switch
            {
                ToolType.Polygon => throw new NotSupportedException("Polygon tools cannot be assigned to tools layer"),
                ToolType.LinearRuler => LinearRulersLayer,
                ToolType.RadiusRuler => RadiusRulersLayer,
                _ => throw new ArgumentOutOfRangeException(nameof(toolType), toolType, null)
            };

        /// <summary>
        /// Example: one linear ruler and no radius rulers sets the linear flag true, the radius
        /// flag false and the main flag true. Polygons never affect any of these flags.
        /// </summary>
        private void RefreshHasContent()
        {
            LinearRulersLayer.HasDrawData.Value = _tools.ToolObjects.Count(t => t.ToolType == ToolType.LinearRuler) > 0;
            RadiusRulersLayer.HasDrawData.Value = _tools.ToolObjects.Count(t => t.ToolType == ToolType.RadiusRuler) > 0;
            HasDrawData.Value = LinearRulersLayer.HasDrawData || RadiusRulersLayer.HasDrawData;
        }

        /// <summary>
        /// The main layer counts as override-inactive exactly when neither sublayer has a ruler.
        /// </summary>
        protected override bool GetIsOverrideInactive() => !HasDrawData;
    }

    public class ToolsSubLayer : SubLayer
    {
        private readonly List<ToolObject> _toolObjects = new();
        private readonly ToolsMainLayer _parent;
        
        public readonly ToolType Type;
        
        public override Sprite Icon => Type.Sprite();
        public IEnumerable<ToolObject> Tools => _toolObjects;
        

        public ToolsSubLayer(string name, Guid contentId, MainLayer parent, ToolType toolType, DataType dataType) : base(name, contentId, parent, dataType)
        {
            // The cast yields null when the parent is not a ToolsMainLayer, and the constructor
            // does not fail in that case.
            _parent = parent as ToolsMainLayer;
            Type = toolType;
                
            RefreshIsOverrideInactive();
        }

        internal void AddTool(ToolObject tool) => _toolObjects.Add(tool);

        internal void RemoveTool(ToolObject tool) => _toolObjects.Remove(tool);

        protected override void OnDispose()
        {
        }

        protected override bool GetIsOverrideInactive() => !HasDrawData;
    }

    public abstract class ToolObject : MonoBehaviour
    {
        public readonly StringWatchable Name = new();
        public SubLayer Layer { get; private set; }

        public Action OnLayerChange;
        public Action OnDeleting;

        public abstract ToolType ToolType { get; }
        
        public abstract Dictionary<string, object> GetCustomProperties();
        public abstract IGeometryObject GetGeometry();
        
        /// <summary>
        /// Handlers are removed from the old layer before the new one is stored, so a tool never
        /// reacts to events from two layers at once. When the layer is null, the tool is only
        /// deactivated and notified.
        /// </summary>
        public void AssignLayer(SubLayer layer)
        {
            if (Layer != null)
            {
                Layer.IsVisible.OnChanged -= SetEnabled;
                Layer.OnDeleting -= DeleteTool;
            }
            
            Layer = layer;

            if (layer != null)
            {
                layer.RefreshIsOverrideInactive();

                transform.SetParent(LayerManager.Instance.SubLayerTransforms[layer]);
                transform.ResetLocalPositionY();

                layer.IsVisible.OnChanged += SetEnabled;
                layer.OnDeleting += DeleteTool;
            }

            // The active state comes from the layer's Settings.IsEnabled here, and later
            // visibility changes drive it through SetEnabled.
            SetEnabled(layer?.Settings.IsEnabled ?? false);
            OnLayerChange?.Invoke();
        }

        private void SetEnabled(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        public GeoJSON.Net.Feature.Feature GetDrawingData(Guid id)
        {
            return FeatureExtensions.CreateBaseDrawingData(
                "Prospect", 
                id, 
                Name,
                DataType.None,
                GetGeometry(),
                GetCustomProperties()
            );
        }

        
        /// <summary>
        /// Detaching first removes the layer handlers. Unity's Destroy is deferred to the end of
        /// the frame, so OnDeleting listeners still see a live object.
        /// </summary>
        public void DeleteTool()
        {
            AssignLayer(null);
            Destroy(gameObject);
            
            OnDeleting?.Invoke();
        }
    }
}

namespace Dorvorio.Pres.Input
{
    public class Inertia 
    {
        /// <summary>
        /// Upper bound on the length of the screen-space drag delta used to seed the velocity.
        /// </summary>
        private readonly float _maxScreenVelocityMagnitude;
        private readonly float _duration;
        private float _elapsedTime;
        
        public Vector3 WorldVelocity { get; private set; }

        public Inertia() : this(60, 4)
        {
        }

        public Inertia(float maxScreenVelocityMagnitude, float duration)
        {
            _maxScreenVelocityMagnitude = maxScreenVelocityMagnitude;
            _duration = duration;
            // Starting elapsed time at the full duration makes Update drive the velocity straight
            // to zero, so a new instance behaves as if stopped.
            _elapsedTime = duration;
        }

        public void Start(Vector2 fromScreenPoint, Vector2 toScreenPoint)
        {
            WorldVelocity = ToInitialWorldVelocity(fromScreenPoint, toScreenPoint);
            _elapsedTime = 0;
        }

        /// <summary>
        /// Example: a drag of (100, 0) with a limit of 60 is clamped to (60, 0). Both the start
        /// point and the start plus the clamped delta are raycast into the world, and their
        /// difference becomes the velocity.
        /// </summary>
        private Vector3 ToInitialWorldVelocity(Vector2 fromScreenPoint, Vector2 toScreenPoint)
        {
            Vector2 deltaScreenPosition = Vector2.ClampMagnitude(toScreenPoint - fromScreenPoint, _maxScreenVelocityMagnitude);
            Vector2 fromScreenPosition = fromScreenPoint + deltaScreenPosition;

            Vector3 fromWorldPosition = MapManager.Instance.ScreenRayToWorldPosition(fromScreenPoint);
            Vector3 toWorldPosition = MapManager.Instance.ScreenRayToWorldPosition(fromScreenPosition);
            return toWorldPosition - fromWorldPosition;
        }

        public void Update()
        {
            // The interpolation fraction grows with elapsed time, and Lerp clamps it at 1. With a
            // duration of 4 and an elapsed time of 1, the velocity moves 25% of the way toward
            // zero on that frame, and the decay compounds from frame to frame.
            WorldVelocity = Vector3.Lerp(WorldVelocity, Vector3.zero, _elapsedTime / _duration);
            _elapsedTime += Time.smoothDeltaTime;
        }

        public void Stop()
        {
            WorldVelocity = Vector3.zero;
            // Setting elapsed time to the duration keeps later Update calls at zero velocity until
            // Start is called again.
            _elapsedTime = _duration;
        }
    }
}
