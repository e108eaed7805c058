/*
 * Reads well top picks from CSV into Welltop objects, taking columns by position in this order:
 * well name, measured top depth, vertical depth, stratigraphic unit name and lithology key. Errors
 * are logged and end the read with a partial list. The CsvReader is disposed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Welltops;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Welltops
{
	public class WelltopsIoCsv : IWelltopsIO
	{
		public IList<IWelltop> LoadWelltops(TextReader textReader)
		{
			var wellTops = new List<IWelltop>();
			var config = new Configuration
			{
				AllowComments = true,
				Delimiter = ",",
				TrimOptions = TrimOptions.Trim
			};
			var csv = new CsvReader(new CsvParser(textReader, config));
			var lineNo = 0;
			try
			{
				// skip line 0
				csv.Read();
				// read header
				csv.ReadHeader();
				lineNo = 1;


				while (csv.Read())
				{
					// Columns are read by index, so the file must keep this column order whatever
					// its header names are.
					var wellName = csv.GetField<string>(0);
					var pickDepthTopMD = Conversions.ParseDouble(csv.GetField<string>(1));
					var pickTopDepthVERTICALTVDMSL = Conversions.ParseDouble(csv.GetField<string>(2));
					var stratUnitLongName = csv.GetField<string>(3);
					var unitLithKey = csv.GetField<string>(4);
					wellTops.Add(new Welltop(stratUnitLongName, wellName, pickDepthTopMD,
						pickTopDepthVERTICALTVDMSL, unitLithKey));
					lineNo += 1;
				}
			}
			catch (Exception e)
			{
				Debug.LogError($"Error reading Welltop CSV file at line {lineNo} : {e.Message}");
			}
			finally
			{
				csv.Dispose();
			}

			return wellTops;
		}
	}
}
