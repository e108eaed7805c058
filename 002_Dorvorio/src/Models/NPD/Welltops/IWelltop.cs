/*
 * Describes one well top, with settable name, well, top, base and level, and coordinates that can
 * only be written through the three Set methods. Each Set method writes a group of fields
 * together, so callers cannot leave a group half-updated.
 */
namespace Dorvorio.Models.NPD.Welltops
{
    public interface IWelltop
    {
        string Name { get; set; }
        string Well { get; set; }
        double Top { get; set; }
        double Base { get; set; }
        
        /// <summary>
        /// There is no setter, so this value comes from the implementation, not from assignment.
        /// </summary>
        double MdThickness { get; }
        string Level { get; set; }
        
        void SetUtmSource(string geodeticDatum, int utmZone, string utmSource);
        void SetTopXyz(double x, double y, double z);
        void SetBaseXyz(double x, double y, double z);

        string GeodeticDatum { get;}

        int UtmZone { get; }

        string UtmSource { get; }

        double TopX { get; }

        double TopY { get; }

        double TopZ { get; }

        double BaseX { get; }

        double BaseY { get; }

        double BaseZ { get; }

        /// <summary>
        /// Lets callers check the coordinates before using them.
        /// </summary>
        bool HasValidXYZ { get; }
    }
}
