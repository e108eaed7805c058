using System.Collections.Generic;
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// An area offered in a licensing round; the reader sets its id and attributes after building it.
    /// </summary>
    public class NpdOfferedLicenceArea : MultiPolygonObject, IOfferedLicenceArea
    {
        public int Id { get; set; }
        public string Strat { get; set; }
        public string PL_nr { get; set; }

        public NpdOfferedLicenceArea(IList<double[][]> polygons) : base(polygons)
        {
        }
    }
}
