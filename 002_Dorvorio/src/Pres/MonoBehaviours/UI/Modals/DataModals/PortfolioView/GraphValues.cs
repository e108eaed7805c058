/*
 * Holds a named series of years with matching values, and trims a group of series so that years at
 * either end with no usable value are dropped. SetValues stores both arrays and recomputes
 * YearRange, and TrimEmpty reads those and rewrites each graph through SetValues.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
	public class GraphValues
	{
		public readonly string Type;

		public int[] YearValues { get; private set; }

		public float[] Values { get; private set; }

		public IntRange YearRange { get; private set; }

		/// <summary>
		/// Leaves YearValues, Values and YearRange unset, so SetValues must run before TrimEmpty
		/// reads this graph.
		/// </summary>
		public GraphValues(string type)
		{
			Type = type;
		}
		
		public GraphValues(string type, int[] yearValues, float[] values)
		{
			Type = type;
			SetValues(yearValues, values);
		}

		/// <summary>
		/// yearValues must be non-empty, since Min and Max throw on an empty sequence; values are
		/// matched to years by position.
		/// </summary>
		internal void SetValues(int[] yearValues, float[] values)
		{
			YearValues = yearValues;
			Values = values;
			YearRange = new IntRange(YearValues.Min(), YearValues.Max());
		}

		public static GraphValues[] TrimEmpty(GraphValues[] graphs)
		{
			// A year counts as having data only if its value passes IsValidValue and is non-zero.
			bool Validate(float v) => v.IsValidValue() && v != 0;

			var range = graphs.SelectMany(g => new[] { g.YearRange.From, g.YearRange.To }).ToArray();
			var newMin = range.Min();
			var newMax = range.Max();
			var tempMin = newMin;
			var tempMax = newMax;

			// If no year has data, tempMin and tempMax keep the overall bounds and nothing is
			// trimmed.
			for (int i = newMin; i <= newMax; i++)
			{
				bool found = false;
				foreach (var graph in graphs)
				{
					if(!graph.YearRange.Includes(i)) continue;

					int index = -1;
					float? value = null;
					try
					{
						index = graph.YearValues.IndexOf(i);
						value = graph.Values[index];

						if (Validate(value.Value))
						{
							found = true;
						}
					}
					catch (Exception e)
					{
						Debug.LogError($"year: {i}, index: {index}, value: {value}\n{e}");
					}
				}

				if (found)
				{
					tempMin = i;
					break;
				}
			}

			for (int i = newMax; i >= newMin; i--)
			{
				bool found = false;
				foreach (var graph in graphs)
				{
					if(graph.YearRange.Includes(i) && Validate(graph.Values[graph.YearValues.IndexOf(i)]))
					{
						found = true;
					}
				}

				if (found)
				{
					tempMax = i;
					break;
				}
			}

			// Example: graphs spanning 2000 to 2010 with data only from 2003 to 2008 give newSize
			// 6; a graph starting at 2000 skips 3 entries and keeps 2003 to 2008.
			if (tempMin > newMin || tempMax < newMax)
			{
				var newSize = tempMax - tempMin + 1;
				foreach (var graph in graphs)
				{
					var size = graph.YearValues.Length;
					var minYear = graph.YearValues.GetFirst();
					var skip = minYear > tempMin ? 0 : tempMin - minYear;
					// Slicing is by position, so each graph's years are treated as consecutive and
					// ascending; a graph that ends before tempMin is left unchanged.
					if (skip >= size) continue;
					graph.SetValues(
						graph.YearValues.TakeLast(size - skip).Take(newSize).ToArray(),
						graph.Values.TakeLast(size - skip).Take(newSize).ToArray());
				}
			}

			return graphs;
		}
	}
}
