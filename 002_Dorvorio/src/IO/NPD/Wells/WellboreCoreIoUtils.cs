/*
 * Converts wellbore core CSV rows into WellboreCore objects, looking up each column by header
 * name. Numbers and dates are converted through the Conversions helpers. A BadDataFound callback
 * shares the isRecordBad flag with the read loop, so a row flagged while it is read is skipped,
 * and the flag is reset before the next row.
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
	public static class WellboreCoreIoUtils
	{
		public static List<IWellboreCore> Parse(TextReader reader)
		{
			var myWellCores = new List<IWellboreCore>();

			// columns (wellbore_core.csv)																			
			//   "wlbName",																						0
			//   "wlbCoreNumber",																				1
			//   "wlbCoreIntervalTop",																			2
			//   "wlbCoreIntervalBottom",																		3
			//   "wlbCoreIntervalUom",																			4
			//   "wlbTotalCoreLength",																			5
			//   "wlbNumberOfCores",																			6
			//   "wlbCoreSampleAvailable",																		7
			//   "wlbNPDID_wellbore",																			8
			//   "wlbCoreDateUpdated",																			9,
			//   "datesyncNPD"																				10

			var lineno = 1;
			// HasHeaderRecord, together with the explicit Read and ReadHeader below, makes the
			// first row the header. With MissingFieldFound set to null, absent fields do not
			// throw.
			var config = new Configuration
			{
				AllowComments = true,
				Delimiter = ",",
				HasHeaderRecord = true,
				TrimOptions = TrimOptions.Trim,
				MissingFieldFound = null
			};

			var isRecordBad = false;
			// The callback captures isRecordBad and lineno, so it marks the current row for the
			// loop to skip. Because lineno is 1 while the first data row is read, the message
			// counts data rows from 1.
			config.BadDataFound = context =>
			{
				isRecordBad = true;
				Debug.LogError($"Bad data found at line {lineno}");
			};

			var csv = new CsvReader(new CsvParser(reader, config));

			// skip header record
			csv.Read();
			csv.ReadHeader();

			while (csv.Read())
			{
				// parse/validate each csv record
				var rec = csv.GetRecord<dynamic>();

				// Rows flagged by BadDataFound are dropped entirely; none of their fields are
				// stored.
				if (!isRecordBad)
				{
					var wlbName = csv.GetField<string>("wlbName");
					var wlbCoreNumber = Conversions.ParseInt(csv.GetField("wlbCoreNumber"));
					var wlbCoreIntervalTop = Conversions.ParseDouble(csv.GetField<string>("wlbCoreIntervalTop"));
					var wlbCoreIntervalBottom = Conversions.ParseDouble(csv.GetField<string>("wlbCoreIntervalBottom"));
					var wlbCoreIntervalUom = csv.GetField<string>("wlbCoreIntervalUom");
					var wlbTotalCoreLength = Conversions.ParseDouble(csv.GetField<string>("wlbTotalCoreLength"));
					var wlbNumberOfCores = Conversions.ParseInt(csv.GetField("wlbNumberOfCores"));
					var wlbCoreSampleAvailable = csv.GetField<string>("wlbCoreSampleAvailable");
					var wlbNPDID_wellbore = Conversions.ParseInt(csv.GetField("wlbNPDID_wellbore"));
					var wlbCoreDateUpdated = Conversions.ParseDate(csv.GetField<string>("wlbCoreDateUpdated"));
					var datesyncNPD = Conversions.ParseDate(csv.GetField<string>("datesyncNPD"));

					myWellCores.Add(new WellboreCore(wlbName, wlbCoreNumber,
						wlbCoreIntervalTop, wlbCoreIntervalBottom, wlbCoreIntervalUom, wlbTotalCoreLength,
						wlbNumberOfCores, wlbCoreSampleAvailable, wlbNPDID_wellbore, wlbCoreDateUpdated,
						datesyncNPD
					));
				}

				// Resetting the flag after every row stops one bad row from suppressing the rows
				// that follow it.
				isRecordBad = false;
				lineno++;
			}

			return myWellCores;
		}
	}
}
