/*
 * Base for a layer placed under a MainLayer, turning its settings entry into derived watchable
 * state. The constructor fetches settings through the parent and wires camera view, zoom, its own
 * and the parent's enable flags, and HasDrawData into IsEnabled, IsVisibleByZoom, IsVisible and
 * IsOverrideInactive. It evaluates each of these once, then registers the layer with LayerManager.
 * Subclasses supply GetIsOverrideInactive and OnDispose. A static pause flag lets a batch of
 * settings edits raise OnAnyLayerSettingChanged once at the end.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.Layers
{
    public abstract class SubLayer : IDisposable
    {
        public Guid ContentId { get; }
        public string Name => Settings.Name;
        /// <summary>
        /// Any name containing "poly" in any letter case gets the polygon icon regardless of data
        /// type.
        /// </summary>
        public virtual Sprite Icon => Name.ToLower().Contains("poly") ? GeoType.Polygon.Sprite() : DataType.Sprite();
        public DataType DataType { get; }
        public MainLayer Parent { get; }

        public EditableSubLayerSettings Settings { get; }
        
        public LayerSettingsModel SettingsModel { get; }
        
        public readonly BoolWatchable IsUsingSettings = new BoolWatchable();
        public readonly BoolWatchable HasDrawData = new BoolWatchable();

        public Action OnDeleting;

        /// <summary>
        /// Starts true and is recomputed during construction.
        /// </summary>
        public readonly BoolWatchable IsOverrideInactive = new BoolWatchable(true);
        /// <summary>
        /// One-shot: handlers run the next time the layer becomes override-inactive and are then
        /// dropped.
        /// </summary>
        public Action OnOverrideInactive;
        public void RefreshIsOverrideInactive() => IsOverrideInactive.Value = GetIsOverrideInactive();
        protected abstract bool GetIsOverrideInactive();
        
        public readonly BoolWatchable IsEnabled = new BoolWatchable(true);
        public readonly BoolWatchable IsVisible = new BoolWatchable(true);
        public readonly BoolWatchable IsVisibleByZoom = new BoolWatchable(true);

        public bool IsEditable => Parent.Settings.IsEditable;

        private bool IsDeleting { get; set; }

        /// <summary>
        /// Shared by all sub-layers and changed only through SetAnyLayerChangeActionPaused.
        /// </summary>
        private static bool _pauseLayerChangeInvoking;
        public static Action OnAnyLayerSettingChanged;
        private static CameraManager _camMan;
        /// <summary>
        /// Resolved on first use and cached for all instances.
        /// </summary>
        private static CameraManager CamMan => _camMan ??= CameraManager.Instance;

        private bool _settingsBoundSubscribed;

        protected SubLayer(string name, Guid contentId, MainLayer parent, DataType dataType)
        {
            ContentId = contentId;
            DataType = dataType;
            
            // Settings come from the parent's settings, keyed by content id and data type, so
            // parent and child see the same object.
            Settings = parent.Settings.EnsureSubLayerSetting(contentId, dataType);
            // Data-type label defaults apply only when the label settings are the concrete
            // LabelSettings class.
            if (Settings.LabelSettings is Dorvorio.Pres.MonoBehaviours.Map.Content.LabelSettings concreteLabelSettings)
                concreteLabelSettings.ApplyDataTypeStandards(dataType);
            // The name passed in overwrites whatever name the settings held.
            Settings.Name = name;
            SettingsModel = dataType.GeoType().AvailableSettings();
            
            // Must be set before RefreshIsEnabled and IsEditable run, since both read Parent.
            Parent = parent;

            CamMan.CurrentViewType.OnChanged += RefreshIsVisible;
            
            CamMan.MapCamera.WatchableCameraZoom.OnValueChanged += RefreshIsVisibleByZoom;
            Settings.WatchableIsEnabled.OnValueChanged += RefreshIsVisible;
            Settings.WatchableZoomRange.OnValueChanged += RefreshIsVisibleByZoom;
            HasDrawData.OnValueChanged += RefreshIsOverrideInactive;
            IsOverrideInactive.OnValueChanged += CheckOverrideInactive;
            // This calls the subclass override before the subclass constructor body has run;
            // MapObjectSubLayer refreshes again at the end of its constructor.
            RefreshIsOverrideInactive();

            // A change to either flag recomputes IsEnabled.
            foreach (IWatchable iWatchable in new IWatchable[] { Settings.WatchableIsEnabled, Parent.Settings.WatchableIsEnabled })
                iWatchable.OnValueChanged += RefreshIsEnabled;
            
            // IsVisible combines both flags, so changes to either of them recompute it.
            IsEnabled.OnValueChanged += RefreshIsVisible;
            IsVisibleByZoom.OnValueChanged += RefreshIsVisible;
            
            // Initial evaluation; the handlers wired above can pass these changes on to
            // RefreshIsVisible.
            RefreshIsVisibleByZoom();
            RefreshIsEnabled();

            Settings.OnChanged += () =>
            {
                if (!_pauseLayerChangeInvoking)
                    OnAnyLayerSettingChanged?.Invoke();
            };
            
            // Registered last, once all wiring is in place.
            Singleton<LayerManager>.Instance.RegisterSubLayer(this);
        }

        private void CheckOverrideInactive()
        {
            // Handlers are cleared after running, so each subscription fires at most once.
            if (IsOverrideInactive)
            {
                OnOverrideInactive?.Invoke();
                OnOverrideInactive = null;
            }
        }

        /// <summary>
        /// A sub-layer is enabled only when both it and its parent are enabled.
        /// </summary>
        private void RefreshIsEnabled() => IsEnabled.Value = Settings.IsEnabled && Parent.Settings.IsEnabled;

        /// <summary>
        /// With a zoom range of 5 to 15 and camera zoom 12, this sets true.
        /// </summary>
        private void RefreshIsVisibleByZoom() => IsVisibleByZoom.Value = Settings.ZoomRange.Includes(CamMan.MapCamera.CameraZoom);

        private void RefreshIsVisible() => RefreshIsVisible(CamMan.CurrentViewType);

        /// <summary>
        /// Visible only when enabled, within the zoom range and in map or document view.
        /// </summary>
        private void RefreshIsVisible(ViewType viewMode) =>
            IsVisible.Value =
                IsEnabled &&
                IsVisibleByZoom &&
                (viewMode == ViewType.Map || viewMode == ViewType.Document);

        public void BindQuickSettings(LayerSettingsPopup settingsPopup)
        {
            // Delete is bound only when the parent's settings are editable.
            if (IsEditable)
                settingsPopup.OnDeleteClicked += () => Singleton<LayerManager>.Instance.DeleteSubLayerWithCancellation(this);
            
            // Layers without graphics get no styling bindings beyond delete.
            if (!SettingsModel.HasGraphics)
                return;

            settingsPopup.OnLabelsVisibleChanged += enabled => Settings.LabelSettings.IsEnabled = enabled;
            settingsPopup.OnLabelSizeChanged += size => Settings.LabelSettings.Size = size;

            if (SettingsModel.HasPoints)
            {
                settingsPopup.OnUseClustersChanged += Settings.WatchableUseClusters.Set;
                settingsPopup.OnPointSizeChanged += Settings.WatchablePointSize.Set;
                settingsPopup.OnPointSizeFloatChanged += Settings.WatchablePointSizeFloat.Set;
            }

            settingsPopup.OnLineThicknessChanged += Settings.WatchableLineThickness.Set;

            if (SettingsModel.HasPolygons || SettingsModel.HasPoints)
                settingsPopup.OnPolygonRenderTypeChanged += Settings.WatchablePolygonRenderType.Set;
            
            settingsPopup.OnLayerRangeChanged += Settings.WatchableZoomRange.Set;
            settingsPopup.OnLabelRangeChanged += range => Settings.LabelSettings.ZoomRange = range;

            // The tint toggle is bound only alongside opacity, when the tint model allows opacity.
            if (SettingsModel.Tint.AllowOpacity)
            {
                settingsPopup.OnOpacityChanged += Settings.WatchableOpacity.Set;
                settingsPopup.OnTintToggleChanged += Settings.WatchableTintEnabled.Set;
            }
            settingsPopup.OnSaturationChanged += Settings.WatchableSaturation.Set;

            if (SettingsModel.HasAttributes)
                settingsPopup.OnLayerAttributesChanged += Settings.WatchableColorAttribute.Set;
        }

        /// <summary>
        /// Prevents <see cref="OnAnyLayerSettingChanged"/> from being invoked.
        /// </summary>
        public static void SetAnyLayerChangeActionPaused(bool paused)
        {
            // Unpausing raises the event once, covering every edit made while paused.
            _pauseLayerChangeInvoking = paused;
            if (!paused)
                OnAnyLayerSettingChanged?.Invoke();
        }

        public void DeleteLayer()
        {
            IsDeleting = true;
            // OnDeleting runs before Dispose, while listeners are still attached.
            OnDeleting?.Invoke();
            Dispose();
        }

        public void Dispose()
        {
            // Camera and parent watchables are shared with other layers, so only this layer's
            // handlers are removed instead of clearing them.
            CamMan.CurrentViewType.OnChanged -= RefreshIsVisible;
            CamMan.MapCamera.WatchableCameraZoom.OnValueChanged -= RefreshIsVisibleByZoom;
            Parent.Settings.WatchableIsEnabled.OnValueChanged -= RefreshIsEnabled;
            
            IsUsingSettings.RemoveAllListeners();
            HasDrawData.RemoveAllListeners();
            IsOverrideInactive.RemoveAllListeners();
            IsEnabled.RemoveAllListeners();
            IsVisible.RemoveAllListeners();
            IsVisibleByZoom.RemoveAllListeners();
            Settings.RemoveAllListeners();

            // Subclass cleanup runs last, after all listeners are gone.
            OnDispose();
        }

        protected abstract void OnDispose();

        public override string ToString() => Name;
    }
}
