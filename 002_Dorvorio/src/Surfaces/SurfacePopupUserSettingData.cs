/*
 * Holds a serializable snapshot of a surface's popup settings as public fields. The snapshot is
 * copied value by value from a SurfacePopupUserSettings, so later changes to the source do not
 * reach it.
 */
using System;

namespace Dorvorio.Surfaces
{
    /// <summary>
    /// A plain copy of a surface's popup settings, as a presentation slide stores them.
    /// </summary>
    [Serializable]
    public class SurfacePopupUserSettingData
    {
        public Guid SurfaceContentId;
        public int SelectedGradient;
        public float DepthRangeMinValue;
        public float DepthRangeMaxValue;
        public int DepthRangeDropDownIndex;
        public bool ContoursToggle;
        public int ContoursIntervalRange;
        public bool HillShadeToggle;
        public float Scale;
        public int Azimuth;
        public int Altitude;

        /// <summary>
        /// This constructor leaves every field at its default value, with zero numbers and false
        /// toggles.
        /// </summary>
        public SurfacePopupUserSettingData() { }

        public SurfacePopupUserSettingData(SurfacePopupUserSettings source)
        {
            // A null source gives the same defaults as the parameterless constructor instead of
            // throwing.
            if (source == null) return;
            SurfaceContentId = source.SurfaceContentId;
            SelectedGradient = source.SelectedGradient;
            DepthRangeMinValue = source.DepthRangeMinValue;
            DepthRangeMaxValue = source.DepthRangeMaxValue;
            DepthRangeDropDownIndex = source.DepthRangeDropDownIndex;
            ContoursToggle = source.ContoursToggle;
            ContoursIntervalRange = source.ContoursIntervalRange;
            HillShadeToggle = source.HillShadeToggle;
            Scale = source.Scale;
            Azimuth = source.Azimuth;
            Altitude = source.Altitude;
        }
    }
}
