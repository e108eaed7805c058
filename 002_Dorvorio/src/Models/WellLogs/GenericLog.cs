/*
 * Loads well-log text into a log object according to the file extension, and provides depth-lookup
 * helpers over log depth data. Parse picks a CSV or LAS/DEV loader, each created once and cached
 * in a static field, and sets the file name on the result. The lookup helpers treat depths as
 * negative numbers by taking the negated absolute value of each sample. They return an IndexValue
 * that pairs the matched depth with its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.IO.LAS;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
	public class GenericLog : AbstractLog
	{
		public override LogType Type { get; }

		static LogIoDev _logIoDev;
		protected static LogIoDev  LogIoDev => _logIoDev ?? (_logIoDev = new LogIoDev());

		static LogIoCsv _logIoCsv;
		protected static LogIoCsv  LogIoCsv => _logIoCsv ?? (_logIoCsv = new LogIoCsv());

		public override UnitType Unit(PlotSource source, IPlotItem item) => UnitType.None;

		public GenericLog() { }

		public GenericLog(string fileName, string wellboreName, double nullValue, Dictionary<string, string> units, Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString, string depthKey, UnitSystem depthUnitSystem) :
			base( fileName, wellboreName, new[] { nullValue }, units, values, valuesString, depthKey, depthUnitSystem)
		{ }

		public GenericLog(string fileName, string wellboreName, double[] nullValues, Dictionary<string, string> units, Dictionary<string, double[]> values, Dictionary<string, string[]> valuesString, string depthKey, UnitSystem depthUnitSystem) :
			base(fileName, wellboreName, nullValues, units, values, valuesString, depthKey, depthUnitSystem) { }

		public static AbstractLog Parse(string fileName, string logRaw) =>  Parse(fileName, logRaw, 0);

		public static AbstractLog Parse(string fileName, string logRaw, int skipLines)
		{
			// The extension is the text after the last dot, lower-cased. A name without a dot
			// yields the whole name, which reaches the unsupported branch unless the name is
			// literally csv, las or dev.
			var fileType = fileName.Split('.').Last().ToLower();
			
			ILog GetLog()
			{
				if (logRaw.IsNullOrWhitespace())
					throw new MissingReferenceException("AbstractLog.Parse: logRaw is empty");
				
				switch (fileType)
				{
					case "csv":
						return LogIoCsv.LoadFromStream(logRaw);
					case "las":
					case "dev":
						return LogIoDev.LoadFromStream(logRaw);
					default:
						throw new NotImplementedException("File type not supported: " + fileType + ", " + fileName);
				}
			}

			var log = GetLog();
			log.FileName = fileName;
			// The as cast gives null when the loader's result is not an AbstractLog.
			return log as AbstractLog;
		}
	}

	public static class LogExtensions
	{
		public const double StandardNullValue = 9925.5;

		public static bool IsNull(double value) => value.Equals(StandardNullValue);

		/// <summary>
		/// Adds StandardNullValue to the log's own markers; for example, {-1} gives {-1, 9925.5}.
		/// </summary>
		public static double[] GetNullValues(this double[] logNulls) => logNulls.Union(new[] { StandardNullValue }).Distinct().ToArray();

		/// <summary>
		/// Assumes samples get deeper with index. It finds the first sample below utmDepth and
		/// returns whichever of that sample and the previous one is nearer; on a tie the deeper
		/// sample wins. Example: with depths [10, 20, 30] and utmDepth -18, -10 is not below but
		/// -20 is, the distances are 8 and 2, so the result is (-20, 1). If no sample is below, the
		/// last one is returned. An empty array throws.
		/// </summary>
		public static IndexValue GetIndexAtDepth(this double utmDepth, double[] depthValues)
		{
			double? depth = null;
			var count = depthValues.Length;
			for (var i = 0; i < count; i++)
			{
				var currentDepth = -Math.Abs( depthValues[i] );
				if (currentDepth < utmDepth)
				{
					if (!depth.HasValue)
						return new IndexValue(currentDepth, i);

					var prevDepthDist = Math.Abs( utmDepth - depth.Value );
					var currentDepthDist = Math.Abs( utmDepth - currentDepth );
					return prevDepthDist < currentDepthDist
						? new IndexValue(depth.Value, i - 1)
						: new IndexValue(currentDepth, i);
				}
				depth = currentDepth;
			}

			var index = count - 1;
			return new IndexValue(-depthValues[index], index);
		}

		/// <summary>
		/// Returns the center of the first range that contains the depth. Otherwise it picks the
		/// range with the endpoint nearest the depth; only a strictly shorter distance replaces the
		/// best, so the earliest range wins ties. Example: for ranges [0..10] and [20..30] and
		/// depth 15, the distances are 5 and 5, so range 0 is chosen. An empty array throws.
		/// </summary>
		public static IndexValue GetIndexAtDepth(this float utmDepth, Dorvorio.Pres.Utils.FloatRange[] depthRanges)
		{
			utmDepth = -Mathf.Abs(utmDepth);
			var closestIndex = 0;
			var shortestDist = float.PositiveInfinity;
			void TestDistance(float depth, int index)
			{
				var dist = Mathf.Abs(depth - utmDepth);
				if (dist >= shortestDist) return;
				closestIndex = index;
				shortestDist = dist;
			}
			
			for (var i = 0; i < depthRanges.Length; i++)
			{
				var index = i;
				var range = new Dorvorio.Pres.Utils.FloatRange(
					-Mathf.Abs(depthRanges[i].From), 
					-Mathf.Abs(depthRanges[i].To));
				if (range.Includes(utmDepth))
					return new IndexValue(range.Center(), index);
				
				TestDistance(range.From, index);
				TestDistance(range.To, index);
			}
			
			return new IndexValue(new Dorvorio.Pres.Utils.FloatRange(
				-Mathf.Abs(depthRanges[closestIndex].From),
				-Mathf.Abs(depthRanges[closestIndex].To)).Center(), closestIndex);
		}
	}
	
	/// <summary>
	/// Pairs a matched depth value with the index of the sample or range it came from.
	/// </summary>
	public struct IndexValue
	{
		public double Value;
		public int Index;

		public IndexValue(double value, int index)
		{
			Value = value;
			Index = index;
		}
	}
}
