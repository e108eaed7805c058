/*
 * Presets for which settings groups each layer geometry offers: graphics, points, lines or
 * polygons, attributes, and allowed tint adjustments.
 */
namespace Dorvorio.Pres.Layers
{
    public struct LayerSettingsModel
    {

        /// <summary>
        /// Only HasGraphics is set; every other flag stays false, and Tint keeps its default, which
        /// equals AttributeTintSettings.None.
        /// </summary>
        public static LayerSettingsModel None => new LayerSettingsModel
        {
            HasGraphics = false,
        };

        public static LayerSettingsModel Point => new LayerSettingsModel
        {
            HasGraphics = true,
            HasPoints = true,
            HasAttributes = true,
            Tint = AttributeTintSettings.All
        };
        /// <summary>
        /// Lines allow opacity and saturation tint but not gradient, whereas Point and Polygon
        /// allow all three.
        /// </summary>
        public static LayerSettingsModel Line => new LayerSettingsModel
        {
            HasGraphics = true,
            HasLines = true,
            HasAttributes = true,
            Tint = new AttributeTintSettings(allowOpacity: true, allowSaturation: true, allowGradient: false),
        };  
        
        public static LayerSettingsModel Polygon => new LayerSettingsModel
        {
            HasGraphics = true,
            HasPolygons = true,
            HasAttributes = true,
            Tint = AttributeTintSettings.All
        };

        public bool HasGraphics;
        public bool HasPoints;
        public bool HasLines;
        public bool HasPolygons;
        public bool HasAttributes;
        public AttributeTintSettings Tint;
    }
}
