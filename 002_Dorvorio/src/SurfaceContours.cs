/*
 * Holds a surface's contour lines; the list starts empty, never null.
 */
namespace Dorvorio
{
    public class SurfaceContours
    {
        public System.Collections.Generic.List<Contour> Contours { get; set; } = new System.Collections.Generic.List<Contour>();
    }   
}
