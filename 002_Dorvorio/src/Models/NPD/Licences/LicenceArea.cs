/*
 * Adds licence registry attributes to a multi-polygon outline. The constructor hands the geometry
 * to the MultiPolygonObject base and sets only Name; every other attribute is a settable property
 * filled in afterwards.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// The outline of a licence with its registry attributes.
    /// </summary>
    public class LicenceArea : MultiPolygonObject, ILicenceArea
    {
        /// <summary>
        /// ProductionLicenceId and LastOperatorId are plain ints; this class holds no link from
        /// them to any other object.
        /// </summary>
        public int ProductionLicenceId { get; set; }
        public int LastOperatorId { get; set; }
        public int IcaLicencingActivityId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string StatusCurrentArea { get; set; }
        public DateTime DateGranted { get; set; }
        public DateTime DateInitialPeriodExpires { get; set; }
        public DateTime DateLastChanged { get; set; }
        public DateTime DateUpdated { get; set; }
        public DateTime DateValidTo { get; set; }
        public string Stratigraphical { get; set; }
        public string LastOperatorNameLong { get; set; }
        public string InitialPeriod { get; set; }
        public string LicensingActivityName { get; set; }
        public string MainArea { get; set; }
        public string OriginalArea { get; set; }
        public string PhaseCurrent { get; set; }

        /// <summary>
        /// An area named after its licence; each coordinate array becomes one polygon.
        /// </summary>
        public LicenceArea(string name, IList<double[][]> polygons) : base(polygons)
        {
            // Until a caller sets them, the other ints stay 0, the strings null and the dates at
            // their DateTime default.
            Name = name;
        }
    }
}
