/*
 * Reads wellbore document CSV rows from a TextReader into WellboreDocument objects, fetching each
 * column by header name. Sizes, ids and dates are converted through the Conversions helpers. A
 * failing row ends the read: the error is written to the console, the rows parsed so far are
 * returned, and the reader is disposed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellboreDocumentIoCsv : IWellboreDocumentIo
	{
		public List<IWellboreDocument> Load(TextReader reader)
		{
			var wellboreDocumentList = new List<IWellboreDocument>();

			// columns (wellbore_document)
			//   "wlbName",																						0
			//   "wlbDocumentType",																				1
			//   "wlbDocumentName",																				2
			//   "wlbDocumentUrl",																				3
			//   "wlbDocumentFormat",																			4
			//   "wlbDocumentSize",																				5
			//   "wlbNPDID_wellbore",																			6
			//   "wlbDocumentDateUpdated",																		7
			//   "datesyncNPD"																					8

			var config = new Configuration
			{
				AllowComments = true,
				Delimiter = ",",
				HasHeaderRecord = true,
				TrimOptions = TrimOptions.Trim
			};

			// No MissingFieldFound override is set, so an absent column makes CsvHelper throw. The
			// catch below then turns that into an early end of the list.
			var csv = new CsvReader(new CsvParser(reader, config));
			var lineNo = 1;

			try
			{
				// skip header record
				csv.Read();
				csv.ReadHeader();

				while (csv.Read())
				{
					var wlbName = csv.GetField<string>("wlbName");
					var wlbDocumentType = csv.GetField<string>("wlbDocumentType");
					var wlbDocumentName = csv.GetField<string>("wlbDocumentName");
					var wlbDocumentUrl = csv.GetField<string>("wlbDocumentUrl");
					var wlbDocumentFormat = csv.GetField<string>("wlbDocumentFormat");
					var wlbDocumentSize = Conversions.ParseInt(csv.GetField("wlbDocumentSize"));
					var wlbNPDID_wellbore = Conversions.ParseInt(csv.GetField("wlbNPDID_wellbore"));
					var wlbDocumentDateUpdated = Conversions.ParseDate(csv.GetField<string>("wlbDocumentDateUpdated"));
					var datesyncNPD = Conversions.ParseDate(csv.GetField<string>("datesyncNPD"));

					wellboreDocumentList.Add(new WellboreDocument(
						wlbName, wlbDocumentType, wlbDocumentName, wlbDocumentUrl, wlbDocumentFormat, wlbDocumentSize,
						wlbNPDID_wellbore, wlbDocumentDateUpdated, datesyncNPD));
					lineNo += 1;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine($"Error reading CSV file at line {lineNo} : {e.Message}");
			}
			finally
			{
				// The caller's reader is released even after a failure and cannot be reused
				// afterwards.
				reader.Dispose();
				reader.Close();
			}

			return wellboreDocumentList;
		}
	}
}
