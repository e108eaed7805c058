using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.Wellpath
{
    /// <summary>
    /// A wellbore trajectory as read: parallel arrays of measured depth and X, Y, Z, with the
    /// history of what was done to it.
    /// </summary>
    public class WellpathRaw : IWellpathRaw
    {
        /// <summary>
        /// The shared "no well path" value that readers give for files they cannot read.
        /// </summary>
        public static readonly IWellpathRaw NoneExisting = new WellpathRaw();

        private readonly List<string> _history = new List<string>();

        public string Wellbore { get; set; }
        public double KellyBushing { get; set; }
        public double[] Md { get; private set; }
        public double[] X { get; private set; }
        public double[] Y { get; private set; }
        public double[] Z { get; private set; }
        public double TD { get; private set; }
        public int UtmZone { get; }
        public string GeodeticDatum { get; }

        /// <summary>
        /// True vertical depth below mean sea level: Z taken as a positive depth.
        /// </summary>
        public double[] TvdMsl => Z.Select(Math.Abs).ToArray();

        /// <summary>
        /// True vertical depth below the kelly bushing: the depth below sea level plus the
        /// bushing's elevation.
        /// </summary>
        public double[] TvdRkb => Z.Select(z => Math.Abs(z) + KellyBushing).ToArray();

        public bool HasTrajectoryData => Md.Length > 0;

        /// <summary>
        /// Mean measured-depth distance between samples; 0 with fewer than two samples.
        /// </summary>
        public double AvgDepthStep => Md.Length < 2 ? 0d : (Md[Md.Length - 1] - Md[0]) / (Md.Length - 1);

        public string[] HistoryLog => _history.ToArray();

        private WellpathRaw()
        {
            Wellbore = string.Empty;
            GeodeticDatum = string.Empty;
            Md = X = Y = Z = new double[0];
        }

        /// <summary>
        /// A well path whose total depth is its deepest measured depth.
        /// </summary>
        public WellpathRaw(string wellbore, double kellyBushing, double[] md, double[] x, double[] y, double[] z,
            string geodeticDatum, int utmZone)
            : this(wellbore, kellyBushing, md.Length > 0 ? md.Max() : 0d, md, x, y, z, geodeticDatum, utmZone, null)
        {
        }

        /// <summary>
        /// A well path with its total depth given, and a first history line if history is not
        /// empty.
        /// </summary>
        public WellpathRaw(string wellbore, double kellyBushing, double td, double[] md, double[] x, double[] y,
            double[] z, string geodeticDatum, int utmZone, string history)
        {
            Wellbore = wellbore;
            KellyBushing = kellyBushing;
            GeodeticDatum = geodeticDatum;
            UtmZone = utmZone;
            if (!SetData(md, td, x, y, z))
            {
                throw new ArgumentException("The measured depth, X, Y and Z arrays of " + wellbore + " differ in length.");
            }
            if (!string.IsNullOrEmpty(history))
            {
                AddHistory(history);
            }
        }

        public void AddHistory(string newHistory)
        {
            _history.Add(newHistory);
        }

        /// <summary>
        /// Takes the arrays only when all four are present and of the same length.
        /// </summary>
        public bool SetData(double[] mdepth, double td, double[] x, double[] y, double[] z)
        {
            if (mdepth == null || x == null || y == null || z == null)
            {
                return false;
            }
            if (x.Length != mdepth.Length || y.Length != mdepth.Length || z.Length != mdepth.Length)
            {
                return false;
            }
            Md = mdepth;
            X = x;
            Y = y;
            Z = z;
            TD = td;
            return true;
        }
    }
}
