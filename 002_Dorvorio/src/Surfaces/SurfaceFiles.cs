/*
 * Pairs a file name with a URL, both plain strings.
 */
namespace Dorvorio.Surfaces {
    public class SurfaceFiles {
        public string fileName { get; set; }
        public string url { get; set; }
    }
}
