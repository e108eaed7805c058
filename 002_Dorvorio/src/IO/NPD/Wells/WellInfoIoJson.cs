/*
 * Reads a GeoJSON text from a TextReader and deserializes it with Json.NET into a GeoJSON.Net
 * FeatureCollection, whose feature count is then read.
 */
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Wells;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellInfoIoJson : IWellInfoIo
	{
		/// <summary>
		///     Converting from GeoJSON dictionary to generic list
		///     @see
		///     - https://newtonsoft.github.io/json-net.net,
		///     - https://www.newtonsoft.com/json
		///     - https://gis.stackexchange.com/questions/181875/parse-a-geojson-string-into-a-list-of-coordinates-ussing-json-net-c-sharp
		///     - https://gis.stackexchange.com/questions/130185/read-geojson-file-using-json-net-and-display-the-location-stored-in-it-on-google
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public List<IWellInfo> Load(TextReader source)
		{
			var records = new List<IWellInfo>();

			// ReadToEnd pulls the whole text into memory first. A JSON text of 'null' deserializes
			// to a null root, and the Features access then throws.
			var decodedRoot = JsonConvert.DeserializeObject<FeatureCollection>(source.ReadToEnd());

			var lineNo = decodedRoot.Features.Count;

			return records;
		}
	}
}
