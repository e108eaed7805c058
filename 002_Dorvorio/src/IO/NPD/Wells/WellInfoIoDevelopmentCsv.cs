/*
 * Reads the wellbore development CSV from a TextReader into IWellInfo objects, looking up every
 * column by its header name. Each row builds a WellInfo from the wellbore name and decimal-degree
 * coordinates, then fills the remaining properties. Numbers and dates go through the Conversions
 * helpers, and yes/no flags are set by exact string tests. An error stops the read and is logged
 * to the Unity console, and the rows parsed so far are returned. The reader is disposed in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellInfoIoDevelopmentCsv : IWellInfoIo
	{
		public List<IWellInfo> Load(TextReader reader)
		{
			var list = new List<IWellInfo>();

			// With MissingFieldFound set to null, CsvHelper does not throw when a requested field
			// is absent from a row. TrimOptions.Trim strips surrounding whitespace from every
			// field.
			var config = new Configuration
			{
				AllowComments = true,
				Delimiter = ",",
				TrimOptions = TrimOptions.Trim,
				MissingFieldFound = null
			};

			// Entry and completion dates are expected day first, in the form dd.MM.yyyy.
			const string dateFormat = "dd.MM.yyyy";
			var lineNo = 1;
			try
			{
				var csv = new CsvReader(new CsvParser(reader, config));

				// skip header record
				csv.Read();
				csv.ReadHeader();

				while (csv.Read())
				{
					var wlbWellboreName = csv.GetField<string>("wlbWellboreName");
					var nsDecDeg = csv.GetField<string>("wlbNsDecDeg");
					var ewDesDeg = csv.GetField<string>("wlbEwDesDeg");

					IWellInfo wellInfo =
						new WellInfo(wlbWellboreName, Conversions.ParseDouble(nsDecDeg),
							Conversions.ParseDouble(ewDesDeg));

					wellInfo.WellName = csv.GetField<string>("wlbWell");
					wellInfo.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");
					wellInfo.ProductionLicense = csv.GetField<string>("wlbProductionLicence");
					wellInfo.Purpose = csv.GetField<string>("wlbPurpose");
					wellInfo.Status = csv.GetField<string>("wlbStatus");
					wellInfo.Content = csv.GetField<string>("wlbContent");
					wellInfo.WellType = csv.GetField<string>("wlbWellType");
					var wlbSubSea = csv.GetField<string>("wlbSubSea");
					// A flag is true only for the exact upper-case text 'YES'. Any other text,
					// including empty or absent values, gives false.
					wellInfo.IsSubsea = "YES".Equals(wlbSubSea);

					// DateTime.MaxValue is passed to ParseDate together with the format. The
					// result is stored as a short date string, which follows the current culture.
					var entryDate = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"), dateFormat,
						DateTime.MaxValue);
					wellInfo.EntryDate = entryDate.ToShortDateString();

					var completionDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"), dateFormat,
						DateTime.MaxValue);
					wellInfo.CompletionDate = completionDate.ToShortDateString();

					wellInfo.Field = csv.GetField<string>("wlbField");
					wellInfo.DrillingPermit = csv.GetField<string>("wlbDrillPermit");
					wellInfo.Discovery = csv.GetField<string>("wlbDiscovery");

					var wellDisc = csv.GetField<string>("wlbDiscoveryWellbore");
					wellInfo.IsDiscoveryWellbore = "YES".Equals(wellDisc);

					wellInfo.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));

					wellInfo.FinalVerticalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbFinalVerticalDepth"));
					wellInfo.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));
					wellInfo.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));

					wellInfo.KickOffPoint = Conversions.ParseDouble(csv.GetField<string>("wlbKickOffPoint"));
					wellInfo.MainArea = csv.GetField<string>("wlbMainArea");
					wellInfo.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");
					wellInfo.TypeOfDrillingFacility = csv.GetField<string>("wlbFacilityTypeDrilling");

					var wellMov = csv.GetField<string>("wlbDrillingFacilityFixedOrMoveable");
					// Only the exact text 'MOVABLE' marks the drilling facility as movable.
					wellInfo.IsDrillingFacilityMovable = "MOVABLE".Equals(wellMov);

					wellInfo.ProductionFacility = csv.GetField<string>("wlbProductionFacility");

					var wellMul = csv.GetField<string>("wlbMultilateral");
					wellInfo.IsMultilateral = "YES".Equals(wellMul);

					wellInfo.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));
					wellInfo.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));
					wellInfo.PlotSymbol = Conversions.ParseInt(csv.GetField<string>("wlbPlotSymbol"));

					wellInfo.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");
					wellInfo.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));
					wellInfo.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));
					wellInfo.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));

					wellInfo.FactUrl = csv.GetField<string>("wlbFactPageUrl");
					wellInfo.MapUrl = csv.GetField<string>("wlbFactMapUrl");

					wellInfo.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));
					var dscNpdidDiscovery = Conversions.ParseInt(csv.GetField<string>("dscNpdidDiscovery"));
					var fldNpdidField = Conversions.ParseInt(csv.GetField<string>("fldNpdidField"));

					wellInfo.Date_Uploaded = csv.GetField<string>("datesyncNPD");

					list.Add(wellInfo);
					lineNo += 1;
				}
			}
			catch (Exception e)
			{
				// The error is logged and not rethrown, so a malformed row ends the load and the
				// caller receives the rows read before it.
				Debug.LogError($"Error reading CSV file at line {lineNo} : {e.Message}");
			}
			finally
			{
				// The caller's reader is released here, even after a failure, so it cannot be read
				// again.
				reader.Dispose();
				reader.Close();
			}

			return list;
		}
	}
}
