/*
 * Keeps a well-log file's curves under a fixed set of composite keys, maps a few alternative
 * mnemonics onto those keys, and drops all other curves. Parse reads the file through
 * GenericLog.Parse, finds the depth column, and passes the result to the constructor.
 * AvailableItems turns the kept keys back into catalog items for plotting. Unit maps each item
 * symbol to its unit.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;

namespace Dorvorio.Models.WellLogs
{
	public class CompositeLog : AbstractLog, IPlotDataLog
	{
		public const string GammaRayKey = "GR";
		public const string CaliperKey = "CALI";
		public const string DensityKey = "DEN";
		public const string NeutronKey = "NEU";
		public const string SonicKey = "SONIC";
		public const string DeepResistivityKey = "RDEP";
		public const string RMEDKey = "RMED"; // Medium resistivity
		public const string RSHAKey = "RSHA"; // Shallow resistivity
		public const string RMICKey = "RMIC"; // Micro resistivity

		/// <summary>
		/// Static and overwritten by every CompositeLog constructor, so it holds the null markers
		/// of the most recently built log.
		/// </summary>
		public static double[] GenericNullValues { get; private set; } = new double[0];

		public string[] AllKeys => new [] { GammaRayKey, CaliperKey, DensityKey, NeutronKey, SonicKey, DeepResistivityKey, RMEDKey, RSHAKey, RMICKey };
		
		public override Dictionary<string, double[]> Values { get; } = new Dictionary<string, double[]>();

		public override LogType Type { get; }

		public PlotInputType[] InputTypes { get; } = { PlotInputType.Selection };

		public CompositeLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units, Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString, string depthKey, UnitSystem depthUnitSystem, LogType type) : 
			base(fileName, wellboreName, nullValues, units, values, valuesString, depthKey, depthUnitSystem)
		{
			GenericNullValues = nullValues;
			
			Type = type;
			
			// Example: a curve named "NPHI" is stored as "NEU". A curve named "DEPT" maps to
			// itself and is not in AllKeys, so it is skipped. If two source keys map to the same
			// key, such as "DT" and "SONIC", Dictionary.Add throws.
			foreach (var item in values)
			{
				var key = TryMapKey(item.Key);
				if (!AllKeys.Contains(key)) continue;
				Values.Add(key, item.Value);
			}
		}

		string TryMapKey(string key)
		{
			switch (key)
			{
				case "DT": return SonicKey;
				// Matching is exact, so only these spellings are mapped, including one with a
				// trailing space.
				case "ILD": case "ILD ": return DeepResistivityKey;
				case "NPHI": return NeutronKey;
				case "RHOB": return DensityKey;
				default: return key;
			}
		}
		
		/// <summary>
		/// Walks AllKeys in its fixed order, so items come out in that order whatever the file's
		/// column order. A kept key that the catalog cannot resolve is reported through
		/// Debug.LogError and skipped.
		/// </summary>
		public IEnumerable<CompositeItem> AvailableItems()
		{
			foreach (var key in AllKeys)
			{
				if (!Values.ContainsKey(key))
					continue;
				var parsedItem = CompositeLibrary.ParseBySymbol(key);
				if (parsedItem == null)
				{
					Debug.LogError("Can't find composite item: " + key);
					continue;
				}
				yield return parsedItem;
			}
		}

		public override UnitType Unit(PlotSource source, IPlotItem item)
		{
			if (item == null)
				return UnitType.None;
			
			switch (item.Symbol)
			{
				case GammaRayKey: return UnitType.Gapi;
				case CaliperKey: return UnitType.Inch;
				case DensityKey: return UnitType.GSqrCm;
				case NeutronKey: return UnitType.SqrM;
				case SonicKey: return UnitType.Foot;
				case DeepResistivityKey: return UnitType.Ohm;
				case RMEDKey: return UnitType.Ohm;
				case RSHAKey: return UnitType.Ohm;
				case RMICKey: return UnitType.Ohm;
				default: return UnitType.None;
			}
		}

		/// <summary>
		/// Returns the first key, in dictionary enumeration order, that is exactly "DEPT" or
		/// "DEPTH". If there is none, it reports the error and returns an empty string.
		/// </summary>
		static string GetDepthKey(Dictionary<string, double[]> values)
		{
			var keys = new[] {"DEPT", "DEPTH"};
			foreach (var key in values.Keys)
			{
				if (keys.Contains(key))
					return key;
			}
			Debug.LogError("Missing depth-key for composite log");
			return string.Empty;
		}

		public static CompositeLog Parse(string fileName, string logRaw)
		{
			var log = GenericLog.Parse(fileName, logRaw);
			var name = log.WellboreName;
			return new CompositeLog(fileName, name, log.NullValues, log.Units, log.Values, log.ValuesString,
				GetDepthKey(log.Values), log.DepthUnitSystem, log.Type);
		}

		/// <summary>
		/// The item type argument is not used. All available items go into a single "All" group,
		/// and that sequence is evaluated anew each time it is enumerated.
		/// </summary>
		public Dictionary<string, IEnumerable<IPlotItem>> GetAvailableData(PlotItemType plotItemType) =>
			new Dictionary<string, IEnumerable<IPlotItem>>
			{
				{ "All", AvailableItems() }
			};
	}
}
