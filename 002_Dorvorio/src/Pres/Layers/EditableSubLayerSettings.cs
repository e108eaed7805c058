/*
 * Holds one sublayer's display settings in an editable, observable form. Every watchable field is
 * listed in AllEvents and passes its changes on to OnChanged, and label settings changes are
 * passed on as well. ChangeTo copies every value from another ISubLayerSettings and raises one
 * more OnChanged at the end if anything changed. GetState builds a SubLayerSettings snapshot.
 * RemoveAllListeners strips the listeners off every watchable and then wires the internal
 * forwarding back up. The file also defines AttributeTintSettings, a set of flags saying which
 * tint adjustments are allowed.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;


namespace Dorvorio.Pres.Layers
{
    public class EditableSubLayerSettings : ISubLayerSettings
    {
        public Action OnChanged { get; set; }

        /// <summary>
        /// Settable because EditableMainLayerSettings.EnsureSubLayerSetting overwrites the id and
        /// type after creating or copying an instance.
        /// </summary>
        public Guid ContentId { get; set; }
        public DataType DataType { get; set; }

        public string Name { get { return WatchableName; } set { WatchableName.Value = value; } }
        public int OrderIndex { get { return WatchableOrderIndex; } set { WatchableOrderIndex.Value = value; } }
        public bool IsEnabled  { get { return WatchableIsEnabled; } set { WatchableIsEnabled.Value = value; } }

        public FloatRange ZoomRange  { get { return WatchableZoomRange; } set { WatchableZoomRange.Value = value; } }
        public bool TintEnabled  { get { return WatchableTintEnabled; } set { WatchableTintEnabled.Value = value; } }

        public float Opacity  { get { return WatchableOpacity; } set { WatchableOpacity.Value = value; } }
        public float Saturation  { get { return WatchableSaturation; } set { WatchableSaturation.Value = value; } }
        public bool UseGradient  { get { return WatchableUseGradient;} set { WatchableUseGradient.Value = value; } }

        public bool UseClusters { 
            get { return WatchableUseClusters;} 
            set 
            {
                WatchableUseClusters.Value = value;
            } 
        }
        /// <summary>
        /// Shared by all instances; SubscribeBaseEvents makes each instance's WatchableUseClusters
        /// invoke it on change.
        /// </summary>
        public static Action OnAnyClusterChange;

        public Size PointSize  { get { return WatchablePointSize.Value; } set { WatchablePointSize.Value = value; } }
        public float PointSizeFloat { get { return WatchablePointSizeFloat.Value; } set { WatchablePointSizeFloat.Value = value; } }

        public PolygonRenderType PolygonRenderType { get { return WatchablePolygonRenderType;} set { WatchablePolygonRenderType.Value = value; } }
        public float LineThickness { get { return WatchableLineThickness;} set { WatchableLineThickness.Value = value; } }

        public ParamValue ActiveColorAttribute { get { return WatchableColorAttribute;} set { WatchableColorAttribute.Value = value; } }
        
        private ILabelSettings _labelSettings;

        /// <summary>
        /// Label settings are not a watchable, so this setter does the forwarding itself. Assigning
        /// the same reference does nothing. A new value takes over the ForwardLabelChanged
        /// subscription from the old one, may be null, and raises OnChanged once.
        /// </summary>
        public ILabelSettings LabelSettings
        {
            get { return _labelSettings; }
            set
            {
                if (_labelSettings == value) return;
                if (_labelSettings != null) _labelSettings.OnChanged -= ForwardLabelChanged;
                _labelSettings = value;
                if (_labelSettings != null) _labelSettings.OnChanged += ForwardLabelChanged;
                OnChanged?.Invoke();
            }
        }

        public readonly Watchable<string> WatchableName = new Watchable<string>("");
        public readonly IntWatchable WatchableOrderIndex = new IntWatchable();
        public readonly BoolWatchable WatchableIsEnabled = new BoolWatchable();
        public readonly SWatchable<FloatRange> WatchableZoomRange = new SWatchable<FloatRange>();
        /// <summary>
        /// Tint starts off explicitly disabled.
        /// </summary>
        public readonly BoolWatchable WatchableTintEnabled = new BoolWatchable(false);
        public readonly FloatWatchable WatchableOpacity = new FloatWatchable();
        public readonly FloatWatchable WatchableSaturation = new FloatWatchable();
        public readonly BoolWatchable WatchableUseGradient = new BoolWatchable();

        public readonly BoolWatchable WatchableUseClusters = new BoolWatchable();
        public readonly SWatchable<Size> WatchablePointSize = new SWatchable<Size>();
        public readonly FloatWatchable WatchablePointSizeFloat = new FloatWatchable();

        public readonly SWatchable<PolygonRenderType> WatchablePolygonRenderType = new SWatchable<PolygonRenderType>();
        public readonly FloatWatchable WatchableLineThickness = new FloatWatchable();

        public readonly SWatchable<ParamValue> WatchableColorAttribute = new SWatchable<ParamValue>();

        /// <summary>
        /// Builds a new array on every access and lists all fourteen watchable fields. A field left
        /// out here would not reach OnChanged and would not be cleared by RemoveAllListeners.
        /// </summary>
        private IEnumerable<IWatchable> AllEvents =>
            new IWatchable[]
            {
                WatchableName,
                WatchableOrderIndex,
                WatchableIsEnabled,
                WatchableZoomRange,
                WatchablePolygonRenderType,
                WatchableLineThickness,
                WatchableOpacity,
                WatchableTintEnabled,
                WatchableSaturation,
                WatchableUseGradient,
                WatchableUseClusters,
                WatchablePointSize,
                WatchablePointSizeFloat,
                WatchableColorAttribute,
            };

        public EditableSubLayerSettings(Guid id, DataType dataType)
        {
            ContentId = id;
            DataType = dataType;
            // _labelSettings must be set before SubscribeBaseEvents, which subscribes to it
            // without a null check.
            _labelSettings = new LabelSettings(); ;
            SubscribeBaseEvents();
        }

        /// <summary>
        /// Wires the internal forwarding. It is called from the constructor and from
        /// RemoveAllListeners after clearing; calling it again without clearing first would attach
        /// every handler twice.
        /// </summary>
        private void SubscribeBaseEvents()
        {
            _labelSettings.OnChanged += ForwardLabelChanged;
            foreach (var watchable in AllEvents)
                watchable.OnValueChanged += () => OnChanged?.Invoke();
            // UseClusters gets a second listener that feeds the shared static cluster event.
            WatchableUseClusters.OnValueChanged += () => OnAnyClusterChange?.Invoke();
        }

        private void ForwardLabelChanged()
        {
            OnChanged?.Invoke();
        }

        public EditableSubLayerSettings ChangeTo(ISubLayerSettings settings)
        {
            // markChanged is attached only while the values are copied, so newChanges records
            // whether any Set actually fired a change.
            var newChanges = false;
            Action markChanged = () => newChanges = true;
            OnChanged += markChanged;

            WatchableName.Set(settings.Name);
            WatchableOrderIndex.Set(settings.OrderIndex);
            WatchableIsEnabled.Set(settings.IsEnabled);
            WatchableZoomRange.Set(settings.ZoomRange);

            WatchableTintEnabled.Set(settings.TintEnabled);
            WatchableOpacity.Set(settings.Opacity);
            WatchableSaturation.Set(settings.Saturation);
            WatchableUseGradient.Set(settings.UseGradient);

            WatchableUseClusters.Set(settings.UseClusters);
            WatchablePointSize.Set(settings.PointSize);
            WatchablePointSizeFloat.Set(settings.PointSizeFloat);

            WatchablePolygonRenderType.Set(settings.PolygonRenderType);
            WatchableLineThickness.Set(settings.LineThickness);

            WatchableColorAttribute.Set(settings.ActiveColorAttribute);

            // Copies into the existing label settings object instead of replacing it; its changes
            // arrive through ForwardLabelChanged and also count toward newChanges.
            LabelSettings.ChangeTo(settings.LabelSettings);
            OnChanged -= markChanged;
            // The final notification comes in addition to the per-field ones and is sent only when
            // something changed.
            if (newChanges)
                OnChanged?.Invoke();
            
            return this;            
        }

        public ISubLayerSettings GetState()
        {
            // Builds a snapshot of the current values. TintEnabled, PolygonRenderType and LineThickness
            // are not constructor arguments, so they are set through the initializer.
            return new SubLayerSettings(ContentId, DataType, Name, OrderIndex, IsEnabled, UseClusters, PointSize, PointSizeFloat, LabelSettings, ZoomRange, Opacity, Saturation, UseGradient, ActiveColorAttribute)
            {
                PointSizeFloat = PointSizeFloat,
                TintEnabled = TintEnabled,
                PolygonRenderType = PolygonRenderType,
                LineThickness = LineThickness,
            };
        }

        /// <summary>
        /// Clears every listener on the label settings and on each watchable, including any added
        /// from outside, then restores this object's own forwarding. Subscribers to OnChanged
        /// itself are left in place.
        /// </summary>
        public void RemoveAllListeners()
        {
            _labelSettings.OnChanged = null;
            foreach (var watchable in AllEvents)
            {
                watchable.RemoveAllListeners();
            }
            WatchableUseClusters.RemoveAllListeners();

            SubscribeBaseEvents();
        }

    }

    /// <summary>
    /// Flags for which attribute tint adjustments a layer kind offers; LayerSettingsModel uses them
    /// per geometry type.
    /// </summary>
    public struct AttributeTintSettings
    {

        public static AttributeTintSettings All => new AttributeTintSettings(allowOpacity: true, allowSaturation: true, allowGradient: true);
        /// <summary>
        /// Matches the struct's default value, where all three flags are false.
        /// </summary>
        public static AttributeTintSettings None => new AttributeTintSettings(allowOpacity: false, allowSaturation: false, allowGradient: false);

        public AttributeTintSettings(bool allowOpacity, bool allowSaturation, bool allowGradient)
        {
            AllowOpacity = allowOpacity;
            AllowSaturation = allowSaturation;
            AllowGradient = allowGradient;
        }

        public bool AllowOpacity { get; }
        public bool AllowSaturation { get; }
        public bool AllowGradient { get; }
        /// <summary>
        /// True when at least one adjustment is allowed; false for None and for a default instance.
        /// </summary>
        public bool Any => AllowOpacity || AllowSaturation || AllowGradient;

    }

    
}
