/*
 * Builds offered licence areas from a JSON document that is read whole into memory. For each entry
 * of its features array, the geometry coordinates go to WktParser, and three properties (Id, strat
 * and PL_nr) are copied onto the new area. Nothing is caught, so file or JSON errors reach the
 * caller.
 */
namespace Dorvorio.IO.NPD.Licences
{
    using Dorvorio.IO.WKT;
    using Dorvorio.Models.NPD.Licences;
    using Dorvorio.Shared.Models.Internal.Utils;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using Mapbox.Json.Linq;

    public class OfferedLicenceAreaIoJsonNet : IOfferedLicenceAreaIo
    {
        public IList<IOfferedLicenceArea> Load(string source)
        {
            IList<IOfferedLicenceArea> results = new List<IOfferedLicenceArea>();

            var jsonObject = JObject.Parse(File.ReadAllText(source));
            // The feature count is taken once up front and the array is indexed by position inside
            // the loop.
            int featureCount = jsonObject["features"].Count();

            for (int i = 0; i < featureCount; i++)
            {
                var properties = jsonObject["features"][i]["properties"];
                // The coordinates token is turned back into JSON text with ToString before
                // WktParser.ParseData parses it.
                IOfferedLicenceArea offeredLicenceArea = new NpdOfferedLicenceArea(WktParser.ParseData(jsonObject["features"][i]["geometry"]["coordinates"].ToString()));
                offeredLicenceArea.Id = Conversions.ParseInt(properties.Value<string>("Id"));
                offeredLicenceArea.Strat = Conversions.ParseText(properties.Value<string>("strat"), string.Empty);
                offeredLicenceArea.PL_nr = Conversions.ParseText(properties.Value<string>("PL_nr"), string.Empty);
                results.Add(offeredLicenceArea);
            }

            return results;
        }
    }
}
