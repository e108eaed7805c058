/*
 * Holds hillshade parameters; each new instance starts at scale 0.004125, azimuth 315 and altitude
 * 45.
 */
namespace Dorvorio.Surfaces {
    public class HillShadeSettings {
        public float Scale { get; set; }
        public int Azimuth { get; set; }
        public int Altitude { get; set; }

        public HillShadeSettings() {
            Scale = 0.004125f;
            Azimuth = 315;
            Altitude = 45;
        }
    }
}
