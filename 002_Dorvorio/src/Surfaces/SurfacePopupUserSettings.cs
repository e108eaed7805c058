using System;
using Newtonsoft.Json;

namespace Dorvorio.Surfaces
{
    /// <summary>
    /// A user's display settings for one surface, as the surface settings popup edits them:
    /// gradient, depth range, contours and hillshade. Every change raises OnSettingsUpdated, which
    /// SurfaceSettingsCollection uses to save the preferences.
    /// </summary>
    public class SurfacePopupUserSettings
    {
        private int _selectedGradient;
        private float _depthRangeMinValue;
        private float _depthRangeMaxValue;
        private int _depthRangeDropDownIndex;
        private bool _contoursToggle;
        private int _contoursIntervalRange;
        private bool _hillShadeToggle;
        private float _scale;
        private int _azimuth;
        private int _altitude;

        /// <summary>The surface these settings belong to.</summary>
        public Guid SurfaceContentId { get; set; }

        /// <summary>Raised after any setting changes; runtime wiring, not saved.</summary>
        [JsonIgnore]
        public Action OnSettingsUpdated { get; set; }

        /// <summary>Index of the colour gradient.</summary>
        public int SelectedGradient { get => _selectedGradient; set => Set(ref _selectedGradient, value); }

        /// <summary>Shallowest depth of the colour range.</summary>
        public float DepthRangeMinValue { get => _depthRangeMinValue; set => Set(ref _depthRangeMinValue, value); }

        /// <summary>Deepest depth of the colour range.</summary>
        public float DepthRangeMaxValue { get => _depthRangeMaxValue; set => Set(ref _depthRangeMaxValue, value); }

        /// <summary>Index of the chosen depth range option in the popup's dropdown.</summary>
        public int DepthRangeDropDownIndex { get => _depthRangeDropDownIndex; set => Set(ref _depthRangeDropDownIndex, value); }

        /// <summary>Whether contour lines are drawn.</summary>
        public bool ContoursToggle { get => _contoursToggle; set => Set(ref _contoursToggle, value); }

        /// <summary>Depth interval between contour lines.</summary>
        public int ContoursIntervalRange { get => _contoursIntervalRange; set => Set(ref _contoursIntervalRange, value); }

        /// <summary>Whether hillshading is on.</summary>
        public bool HillShadeToggle { get => _hillShadeToggle; set => Set(ref _hillShadeToggle, value); }

        /// <summary>Hillshade vertical scale.</summary>
        public float Scale { get => _scale; set => Set(ref _scale, value); }

        /// <summary>Hillshade light direction, degrees.</summary>
        public int Azimuth { get => _azimuth; set => Set(ref _azimuth, value); }

        /// <summary>Hillshade light altitude, degrees.</summary>
        public int Altitude { get => _altitude; set => Set(ref _altitude, value); }

        public SurfacePopupUserSettings()
        {
            var hillShade = new HillShadeSettings();
            _scale = hillShade.Scale;
            _azimuth = hillShade.Azimuth;
            _altitude = hillShade.Altitude;
        }

        public SurfacePopupUserSettings(Guid surfaceContentId) : this()
        {
            SurfaceContentId = surfaceContentId;
        }

        private void Set<T>(ref T field, T value)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnSettingsUpdated?.Invoke();
        }
    }
}
