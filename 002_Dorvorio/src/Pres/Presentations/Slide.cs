/*
 * Holds one slide's saved view: name, number, thumbnail, camera navigation, enter speed, layer,
 * filter, surface, UI layout and widget layout settings, and a graphics overlay, each kept in a
 * watchable. The constructor loads a State snapshot through ChangeTo before it attaches handlers,
 * so later edits raise OnChanged. The Set methods capture values from the application's camera,
 * filter, surface, layer and UI managers, and the Clear methods reset them. GetState returns a
 * State struct of the current values that can build another slide.
 */
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using UnityEngine;


using Dorvorio.Shared.Models.Generic.AuditInfo;
using System;

namespace Dorvorio.Pres.Presentations
{

    public class Slide
    {
        #region Properties

        
        /// <summary>
        /// Backing watchables; each property getter reads through the implicit conversion to the
        /// stored value, and each setter writes Value.
        /// </summary>
        private readonly Watchable<string> _wName;
        private readonly IntWatchable _wNumber;
        private readonly Watchable<Texture2D> _wThumbnail;
        private readonly Watchable<NavigationProperties> _wNavigationProperties;
        private readonly FloatWatchable _wEnterSpeed;
        private readonly Watchable<LayerStates> _wLayerSettings;
        private readonly SWatchable<FilterSettings> _wFilterSettings;
        private readonly SWatchable<SurfaceSettingsPresentation> _wSurfaceSettings;
        private readonly Watchable<UiLayoutSettings> _wUiLayoutSettings;
        private readonly Watchable<WidgetLayout> _wUiWidgetSettings;
        /// <summary>
        /// Created once in the constructor and never replaced, so the OnAnyChange subscription made
        /// there stays valid for the slide's lifetime.
        /// </summary>
        public SlideGraphicsOverlay GraphicsOverlay { get; }

        /// <summary>
        /// Not a watchable, so assigning it does not raise OnChanged.
        /// </summary>
        public AuditInfo AuditInfo { get; set; }
        
        public string Name
        {
            get => _wName;
            set => _wName.Value = value;
        }

        public int Number
        {
            get => _wNumber;
            set => _wNumber.Value = value;
        }

        public Texture2D Thumbnail
        {
            get => _wThumbnail;
            set => _wThumbnail.Value = value;
        }

        public NavigationProperties NavigationProperties
        {
            get => _wNavigationProperties;
            set => _wNavigationProperties.Value = value;
        }

        public float EnterSpeed
        {
            get => _wEnterSpeed;
            set => _wEnterSpeed.Value = value;
        }

        public LayerStates LayerSettings
        {
            get => _wLayerSettings;
            set => _wLayerSettings.Value = value;
        }

        public FilterSettings FilterSettings
        {
            get => _wFilterSettings;
            set => _wFilterSettings.Value = value;
        }

        public SurfaceSettingsPresentation SurfaceSettings
        {
            get => _wSurfaceSettings;
            set => _wSurfaceSettings.Value = value;
        }

        public UiLayoutSettings UiLayoutSettings
        {
            get => _wUiLayoutSettings;
            set => _wUiLayoutSettings.Value = value;
        }

        public WidgetLayout UiWidgetsSettings
        {
            get => _wUiWidgetSettings;
            set => _wUiWidgetSettings.Value = value;
        }

        #endregion
        
        #region Hooks

        /// <summary>
        /// Raised when any watched value changes or the overlay reports a change.
        /// </summary>
        public Action OnChanged;

        #endregion
        
        #region Getters

        public bool HasGraphicsOverlay => GraphicsOverlay.HasOverlayGraphics;

        public bool HasNavigationMeta => NavigationProperties != null;
        /// <summary>
        /// False when NavigationProperties is null, because the null-propagated ViewType cannot
        /// equal Wellbore.
        /// </summary>
        public bool IsWellViewBuild => NavigationProperties?.ViewType == ViewType.Wellbore;
        public bool HasLayersMeta => LayerSettings != null && LayerSettings != null;
        public bool HasFiltersMeta => FilterSettings.HasSettings;
        public bool HasSurfaceSettingsMeta => SurfaceSettings.HasSettings;
        public bool HasUiLayoutMeta => UiLayoutSettings != null;
        public bool HasUiWidgetsMeta => UiWidgetsSettings != null;
        /// <summary>
        /// A plain flag that is not part of State, so GetState does not carry it.
        /// </summary>
        public bool OldSlideImageFix { get; set; }

        #endregion
        
        #region Constructors

        /// <summary>
        /// A slide holding the saved state; any later change to a value raises OnChanged.
        /// </summary>
        public Slide(State state)
        {
            _wName = new Watchable<string>();
            _wNumber = new IntWatchable();
            _wThumbnail = new Watchable<Texture2D>();
            _wNavigationProperties = new Watchable<NavigationProperties>();
            _wEnterSpeed = new FloatWatchable();
            _wLayerSettings = new Watchable<LayerStates>();
            _wFilterSettings = new SWatchable<FilterSettings>();
            _wSurfaceSettings = new SWatchable<SurfaceSettingsPresentation>();
            _wUiLayoutSettings = new Watchable<UiLayoutSettings>();
            _wUiWidgetSettings = new Watchable<WidgetLayout>();
            GraphicsOverlay = new SlideGraphicsOverlay();

            // Runs before any handler is attached, so change events raised while assigning the
            // initial values reach no subscriber and loading does not mark the slide changed.
            ChangeTo(state);

            _wName.OnValueChanged += NotifyChanged;
            _wNumber.OnValueChanged += NotifyChanged;
            // The thumbnail has its own handler, which at present also just raises OnChanged.
            _wThumbnail.OnValueChanged += OnImageChanged;
            _wNavigationProperties.OnValueChanged += NotifyChanged;
            _wEnterSpeed.OnValueChanged += NotifyChanged;
            _wLayerSettings.OnValueChanged += NotifyChanged;
            _wFilterSettings.OnValueChanged += NotifyChanged;
            _wSurfaceSettings.OnValueChanged += NotifyChanged;
            _wUiLayoutSettings.OnValueChanged += NotifyChanged;
            _wUiWidgetSettings.OnValueChanged += NotifyChanged;
            // Overlay edits, such as a new background image id or fit, surface as slide changes
            // too.
            GraphicsOverlay.OnAnyChange += NotifyChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies a snapshot into the watchables. The overlay is updated in place instead of being
        /// replaced, so its subscription survives; a null state.GraphicsOverlay gives an empty
        /// image id and fit 0.
        /// </summary>
        private Slide ChangeTo(State state)
        {
            AuditInfo = state.AuditInfo;
            Name = state.Name;
            Thumbnail = state.Thumbnail;
            Number = state.SlideNumber;
            NavigationProperties = state.NavigationProperties;
            EnterSpeed = state.EnterSpeed;
            SurfaceSettings = state.SurfaceSettings;
            LayerSettings = state.LayerSettings;
            FilterSettings = state.FilterSettings;
            SurfaceSettings = state.SurfaceSettings;
            UiLayoutSettings = state.UiLayoutSettings;
            UiWidgetsSettings = state.WidgetLayout;
            GraphicsOverlay.ChangeTo(state.GraphicsOverlay);
            return this;
        }

        /// <summary>
        /// Load slide settings after open presentation.
        /// </summary>
        public void Activate() => PresentationManager.Instance.ActivateSlide(this);

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void RefreshCurrentNavigation()
        {
            // Captures the active camera's current state as the slide's navigation; the write goes
            // through the watchable and so can raise OnChanged.
            NavigationProperties = CameraManager.Instance.ActiveCamera.GetCurrentState(true);
        }

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void SetCurrentFilterSettings()
        {
            FilterSettings = FilterManager.Instance.GetCurrentFilterSettings();
        }

        /// <summary>
        /// Clear all filter settings from currently selected slide.
        /// </summary>
        public void ClearFilterSettings()
        {
            // Clears by writing the type's default value rather than null.
            FilterSettings = default(FilterSettings);
        }

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void SetCurrentSurfaceSettings()
        {
            // The surface manager comes from the factory on each call, not from a cached instance.
            SurfaceSettings = DataManagerFactory.GetSurfaceManager().GetCurrentSurfaceSetting();
        }

        /// <summary>
        /// Clear all surface settings from currently selected slide.
        /// </summary>
        public void ClearSurfaceSettings()
        {
            SurfaceSettings = default(SurfaceSettingsPresentation);
        }

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void SetCurrentUiLayout()
        {
            UiLayoutSettings = UiLayoutSettings.Current;
        }
        
        /// <summary>
        /// Clear all settings to currently selected slide.
        /// </summary>
        public void ClearUiLayout()
        {
            // Null is what HasUiLayoutMeta tests for, so clearing makes it report false.
            UiLayoutSettings = null;
        }

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void SetCurrentUiWidgetsPrefs()
        {
            UiWidgetsSettings = UiManager.Instance.UiContainer.Widgets.GetCurrentWidgetLayout();
        }
        
        /// <summary>
        /// Clear all widget settings from currently selected slide.
        /// </summary>
        public void ClearUiWidgetSettings()
        {
            UiWidgetsSettings = null;
        }

        /// <summary>
        /// Save all current settings to currently selected slide.
        /// </summary>
        public void SetCurrentLayerSettings()
        {
            LayerSettings = LayerManager.Instance.GetActiveLayerSettings();
        }
        
        /// <summary>
        /// Clear all settings to currently selected slide.
        /// </summary>
        public void ClearLayerSettings()
        {
            LayerSettings = null;
        }

        public void UnLoad()
        {
            // Releases only the overlay's background image; watchables and handlers are left
            // attached.
            GraphicsOverlay.BackgroundImage.Dispose();
        }

        /// <summary>
        /// GraphicsOverlay is a class, so the snapshot holds the same live overlay object, not a
        /// copy; OnChanged and OldSlideImageFix are not captured.
        /// </summary>
        public State GetState()
        {
            return new State
            {
                AuditInfo = AuditInfo,
                Name = Name,
                Thumbnail = Thumbnail,
                SlideNumber = Number,
                NavigationProperties = NavigationProperties,
                EnterSpeed = EnterSpeed,
                SurfaceSettings = SurfaceSettings,
                LayerSettings = LayerSettings,
                FilterSettings = FilterSettings,
                UiLayoutSettings = UiLayoutSettings,
                WidgetLayout = UiWidgetsSettings,
                GraphicsOverlay = GraphicsOverlay
            };
        }

        #endregion
        #region Methods

        /// <summary>
        /// Value snapshot used both to construct a slide and to read one back through GetState.
        /// </summary>
        public struct State
        {
            public AuditInfo AuditInfo { get; set; }
            public string Name { get; set; }
            public Texture2D Thumbnail { get; set; }

            public int SlideNumber { get; set; }

            public NavigationProperties NavigationProperties { get; set; }

            public float EnterSpeed { get; set; }
            
            public LayerStates LayerSettings { get; set; }
            
            public FilterSettings FilterSettings { get; set; }
            
            public SurfaceSettingsPresentation SurfaceSettings { get; set; }
            
            public UiLayoutSettings UiLayoutSettings { get; set; }

            public WidgetLayout WidgetLayout { get; set; }

            public SlideGraphicsOverlay GraphicsOverlay { get; set; }
        }
        #endregion
        
        #region Hooks

        private void NotifyChanged()
        {
            OnChanged?.Invoke();
        }

        private void OnImageChanged()
        {
            OnChanged?.Invoke();
        }

        /// <summary>
        /// A null sprite leaves the thumbnail unchanged; otherwise it writes the sprite's texture
        /// through the watchable, so OnImageChanged fires.
        /// </summary>
        private void SetThumbnailFromSprite(Sprite sprite)
        {
            if (sprite!=null)
            {
                _wThumbnail.Value = sprite.texture;
            }
        }

        #endregion
    }
}
