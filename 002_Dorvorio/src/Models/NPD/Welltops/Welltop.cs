using System;

namespace Dorvorio.Models.NPD.Welltops
{
    /// <summary>
    /// A formation top picked in a well. Read from a file it has only its top; the base and the
    /// positions are set afterwards.
    /// </summary>
    public class Welltop : IWelltop
    {
        private bool _hasTopXyz;
        private bool _hasBaseXyz;

        public string Name { get; set; }
        public string Well { get; set; }

        /// <summary>
        /// Measured depth of the top.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Measured depth of the base; the top's depth until a base is set.
        /// </summary>
        public double Base { get; set; }

        public double MdThickness => Base - Top;

        /// <summary>
        /// The stratigraphic level or lithology key of the unit.
        /// </summary>
        public string Level { get; set; }

        public string GeodeticDatum { get; private set; }
        public int UtmZone { get; private set; }
        public string UtmSource { get; private set; }
        public double TopX { get; private set; }
        public double TopY { get; private set; }

        /// <summary>
        /// Vertical position of the top, negative downwards; from the file's true vertical depth
        /// below sea level until SetTopXyz sets it.
        /// </summary>
        public double TopZ { get; private set; }

        public double BaseX { get; private set; }
        public double BaseY { get; private set; }
        public double BaseZ { get; private set; }

        /// <summary>
        /// True once both the top and the base positions are set.
        /// </summary>
        public bool HasValidXYZ => _hasTopXyz && _hasBaseXyz;

        /// <summary>
        /// A top as read from a well tops file: unit name, well, measured depth, true vertical
        /// depth below sea level and level.
        /// </summary>
        public Welltop(string name, string well, double top, double topTvdMsl, string level)
        {
            Name = name;
            Well = well;
            Top = top;
            Base = top;
            TopZ = -Math.Abs(topTvdMsl);
            BaseZ = TopZ;
            Level = level;
        }

        public void SetUtmSource(string geodeticDatum, int utmZone, string utmSource)
        {
            GeodeticDatum = geodeticDatum;
            UtmZone = utmZone;
            UtmSource = utmSource;
        }

        public void SetTopXyz(double x, double y, double z)
        {
            TopX = x;
            TopY = y;
            TopZ = z;
            _hasTopXyz = true;
        }

        public void SetBaseXyz(double x, double y, double z)
        {
            BaseX = x;
            BaseY = y;
            BaseZ = z;
            _hasBaseXyz = true;
        }
    }
}
