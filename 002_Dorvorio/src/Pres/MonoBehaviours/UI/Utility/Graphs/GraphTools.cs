/*
 * Static graph helpers: they compute rounded tick values for an axis range, map a value to a
 * normalized position on a linear or logarithmic scale, and reshape plot data. Regrouping gathers
 * same-named series from line and radial axes into one line graph per requested name, fading
 * repeated series through AlphaStep objects whose Alpha getter advances on each read. FlattenGraph
 * and CombineModels sum several series into one, point by point, over every integer x between the
 * rounded min and max. Static lists are cleared before each use and copied out with ToArray, so
 * callers get their own arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
	public static class GraphTools
	{
		/// <summary>
		/// Lower bound used in place of zero so that Log10 on the scale start stays finite.
		/// </summary>
		public const float AlmostZero = 0.00001f;
		
		/// <summary>
		/// Scratch lists shared by all calls; results are copied out with ToArray, so a later call
		/// never changes an array already returned.
		/// </summary>
		private static readonly List<float> _valueCache = new List<float>();
		private static readonly List<AxisGraphModel> _graphModelsCache = new List<AxisGraphModel>();
		private static readonly List<AxisGraphModel.SeriesModel> _seriesModelsCache = new List<AxisGraphModel.SeriesModel>();
		private static readonly List<AxisGraphModel.SeriesModel> _lineSeriesModelsCache = new List<AxisGraphModel.SeriesModel>();
		private static readonly List<AxisGraphModel.Point> _pointsCache = new List<AxisGraphModel.Point>();
		private static readonly List<Vector2> _v2Cache = new List<Vector2>();
		private static readonly List<AlphaStep> _alphaStepCache = new List<AlphaStep>();
		
		/// <summary>
		/// Method to calculate specified rounded graph ticks values.
		/// </summary>
		public static float[] GetRoundedTicks(this FloatRange valueRange, int maxTicks)
		{
			// Snaps a step to 1, 2, 5 or 10 times a power of ten; round picks the nearest of
			// these, otherwise it picks the next one up.
			float Rounded(float delta, bool round)
			{
				float multiplier;
				// Splits delta into a power of ten and a scale in [1, 10), e.g. 87 gives power 1
				// and scale 8.7.
				var baseViewports = Mathf.Floor(Mathf.Log10(delta));
				var scale = delta / Mathf.Pow(10, baseViewports);
				if (round)
				{
					if (scale < 1.5f) multiplier = 1f;
					else if (scale < 3f) multiplier = 2f;
					else if (scale < 7f) multiplier = 5f;
					else multiplier = 10f;
				}
				else
				{
					if (scale <= 1.0f) multiplier = 1f;
					else if (scale <= 2.0f) multiplier = 2f;
					else if (scale <= 5.0f) multiplier = 5f;
					else multiplier = 10f;
				}

				return multiplier * Mathf.Pow(10, baseViewports);
			}
			// Worked case: range 0..87 with 5 ticks gives Rounded(87, false) = 100, then 100 / 4 =
			// 25, rounded to 20.
			var deltaValue = Rounded(Rounded(valueRange.To - valueRange.From, false)/(maxTicks - 1), true);
			// Start and end are widened out to whole multiples of the step, so 0..87 gives ticks
			// 0, 20, 40, 60, 80, 100.
			var from = Mathf.Floor(valueRange.From / deltaValue)*deltaValue;
			var to = Mathf.Ceil(valueRange.To / deltaValue) * deltaValue;

			_valueCache.Clear();
			_valueCache.Add(from);
			var value = from;
			// The count check guarantees at least two ticks, even when from already equals to.
			while (_valueCache.Count < 2 || value < to)
			{
				value += deltaValue;
				_valueCache.Add(value);
			}

			return _valueCache.ToArray();
		}
		
		/// <summary>
		/// Method for value remapping from start-end range to the (scale) range according to the scaleType.
		/// </summary>
		public static float TransformValueByScaleType(this float value, float scale, GraphScaleType scaleType)
		{
			// Treats the scale as running from AlmostZero up to scale.
			return TransformValueByScaleType(value, new FloatRange(AlmostZero, scale), scaleType);
		}

		/// <summary>
		/// Method for value remapping from start-end range to the (scale) range according to the scaleType.
		/// </summary>
		public static float TransformValueByScaleType(this float value, FloatRange scale, GraphScaleType scaleType)
		{
			// Zero maps to zero before either branch runs, which also keeps Log10(0) out of the
			// log branch.
			if (value.Equals(0.0f)) return 0.0f;
			switch (scaleType)
			{
				case GraphScaleType.Linear:
					return FloatRange
						.RemapValue(scale, FloatRange.One, value);
				
				case GraphScaleType.Logarithmic:
					// Clamping keeps the start positive so its logarithm is defined.
					var from = Mathf.Max(AlmostZero, scale.From);
					var to = scale.To;
					// Fraction of the log distance, e.g. value 10 on 1..1000 gives (1 - 0) / (3 -
					// 0) ≈ 0.333.
					var progress = (Mathf.Log10(value) - Mathf.Log10(from)) / (Mathf.Log10(to) - Mathf.Log10(from));
					
					// A progress value that fails IsValidValue is logged and returned as 0 rather
					// than thrown.
					if (!FormattingExtensions.IsValidValue(progress)) {
						Debug.LogError($"Can't transform by logarithmic scale: {value}. Scale: {scale}, fixed scale: {from} - {to}");
						return 0;
					}
					return progress;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Total alpha spread that AlphaStep shares out among series with the same name; more
		/// series get a wider spread.
		/// </summary>
		public static float GetMaxTransparencyBlend(int numSegments)
		{
			if (numSegments > 10) return 0.9f;
			if (numSegments > 5) return 0.7f;
			return 0.5f;
		}

		/// <summary>
		/// Regroups data based on provided names.
		/// </summary>
		public static AxisPlotRenderer.TickStack[] RestructureBySeriesName(AxisPlotRenderer.TickStack[] source, string[] names, bool stackLinePlots, float[] xAxis)
		{
			if (!source.HasContent()) return source;
			
			var ret = new AxisPlotRenderer.TickStack[source.Length];
			for (int i = 0; i < source.Length; i++)
			{
				// Keeps each stack's name and regroups its sub-stacks with the same arguments.
				ret[i] = new AxisPlotRenderer.TickStack(source[i].Name, RestructureBySeriesName(source[i].SubStacks, names, stackLinePlots, xAxis));
			}
			return ret;
		}
		
		/// <summary>
		/// Regroups data based on provided names.
		/// </summary>
		public static AxisGraphModel[] RestructureBySeriesName(AxisGraphModel[] source, string[] names, bool stackLinePlots, float[] xAxis)
		{
			// If any input is empty, the source array is returned unchanged.
			if (!source.HasContent() || !names.HasContent() || !xAxis.HasContent()) return source;
			
			_graphModelsCache.Clear();
			_seriesModelsCache.Clear();
			_lineSeriesModelsCache.Clear();
			_alphaStepCache.Clear();
			
			// Counts for alpha stepping span graphs on every axis type, not only line and radial.
			var series = source.SelectMany(s => s.Graphs).Where(g => g != null).ToArray();

			var distinct = series.Select(g => g.Name).Distinct().ToArray();
			for (int i = 0; i < distinct.Length; i++)
			{
				var seriesName = distinct[i];
				var numSeries = series.Count(s => s.Name == seriesName);
				_alphaStepCache.Add(new AlphaStep(seriesName, numSeries));
			}
			
			for (int i = 0; i < names.Length; i++)
			{
				var name = names[i];

				// Only line and radial (the portfolio's) axes are regrouped; series on other axis
				// types are dropped from the result.
				foreach (var axis in source.Where(m => m.Type == SerializableAxisGraphModel.AxisType.Line || m.Type == SerializableAxisGraphModel.AxisType.Radial))
				{
					foreach (var graph in axis.Graphs)
					{
						if (graph == null || !graph.Name.Equals(name)) continue;

						// Reading Alpha advances that name's step, so each further same-named
						// series comes out more opaque; names without an entry use 1.
						var alpha =  _alphaStepCache.FirstOrDefault(a => a.SeriesName == graph.Name)?.Alpha ?? 1f;
						// The new series takes the axis name, so within a group the series are
						// told apart by the axis they came from.
						var serie = new AxisGraphModel.SeriesModel(axis.Name, graph.Color.Alpha(alpha), graph.Points)
						{
							PlotType = graph.PlotType, OverridePlotDirection = graph.OverridePlotDirection
						};
						
						_seriesModelsCache.Add(serie);
					}
				}

				// Names with no matching graph produce no output model; the result follows the
				// order of names.
				if (_seriesModelsCache.HasContent())
				{
					_graphModelsCache.Add(new AxisGraphModel(SerializableAxisGraphModel.AxisType.Line, _seriesModelsCache.ToArray())
					{
						Name = name
					});
					_seriesModelsCache.Clear();
				}
			}
			
			return _graphModelsCache.ToArray();
		}

		/// <summary>
		/// Combines values on the same Y axis
		/// </summary>
		public static AxisGraphModel.SeriesModel FlattenGraph(AxisGraphModel.SeriesModel[] models, GraphPlotType plotType, string name = "Combined")
		{
			// Returns null when there are no models or no points at all.
			if (!models.HasAny()) return null;

			_pointsCache.Clear();
			var xAxis = models.SelectMany(m => 
				m.Points.Select(p => p.Position.x)).ToArray();

			if (!xAxis.HasContent()) return null;

			// Worked case: A (0,2),(1,3) and B (1,4),(2,1) give x from 0 to 2 with sums 2, 7, 1.
			var fromTo = new IntRange(Mathf.RoundToInt(xAxis.Min()), Mathf.RoundToInt(xAxis.Max()));
			for (var j = fromTo.From; j <= fromTo.To; j++)
			{
				var point = new AxisGraphModel.Point(Vector2.right * j)
				{
					IsValid = false,
				};
				foreach (var series in models)
				{
					// Only a point at exactly x = j counts, so points with a fractional x never
					// contribute here.
					if (!TryGetValueY(series, j, out var oldPoint)) continue;
					if (!oldPoint.IsValid) continue;
					// A combined point stays invalid unless at least one series has a valid point
					// at that x.
					point.IsValid = true;
					point.Position.y += oldPoint.Position.y;
				}
				_pointsCache.Add(point);
			}

			// The color comes from the first model.
			return new AxisGraphModel.SeriesModel(name, models.GetFirst().Color, _pointsCache.ToArray())
			{
				PlotType = plotType
			};
		}

		/// <summary>
		/// First point that has the provided X axis position
		/// </summary>
		public static bool TryGetValueY(AxisGraphModel.SeriesModel series, float axisX, out AxisGraphModel.Point point)
		{
			// On failure the out point is a zero point at the origin.
			point = new AxisGraphModel.Point(Vector2.zero);
			foreach (var p in series.Points)
			{
				if (p.IsValid && p.Position.x == axisX)
				{
					point = p;
					return true;
				}
			}

			return false;
		}

		public static bool TryGetIndexFromPointsCache(float valueX, List<Vector2> cache, out int index)
		{
			for (int i = 0; i < cache.Count; i++)
			{
				// Matches within 0.001 and returns the first match; -1 is reported when none is
				// found.
				if (Math.Abs(cache[i].x - valueX) < 0.001f)
				{
					index = i;
					return true;
				}
			}

			index = -1;
			return false;
		}

		public static int GetIndexFromPointsArray(float valueX, Vector2[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (Math.Abs(array[i].x - valueX) < 0.001f)
				{
					return i;
				}
			}

			return -1;
		}
		
		/// <summary>
		/// Combines values on the same Y axis
		/// </summary>
		public static AxisGraphModel.SeriesModel CombineModels(string name, Color color, AxisGraphModel.SeriesModel[] models)
		{
			if (!models.HasContent()) return null;
			
			var xAxis = models.SelectMany(g => g.Points).Select(p => p.Position.x).ToArray();
			if(!xAxis.HasContent()) return null;
			var xStart = Mathf.RoundToInt(xAxis.Min());
			var xEnd = Mathf.RoundToInt(xAxis.Max());

			_v2Cache.Clear();
			// Every integer x in range starts at y 0, so the result has no gaps.
			for (int i = xStart; i <= xEnd; i++)
			{
				_v2Cache.Add(new Vector2(i, 0));
			}
			
			foreach (var model in models)
			{
				foreach (var point in model.Points)
				{
					// Each point's x is rounded to the nearest integer and every point is added,
					// valid or not; A (0.4,1),(1,2) with B (1,3) gives (0,1),(1,5).
					if (TryGetIndexFromPointsCache(Mathf.RoundToInt(point.Position.x), _v2Cache, out var valueIndex))
					{
						var old = _v2Cache[valueIndex];
						var newY = point.Position.y;
						var resultY = old.y + newY;

						_v2Cache[valueIndex] = new Vector2(old.x, resultY);
					}
				}
			}

			// Plot type and direction come from the first model; name and color come from the
			// arguments.
			var firstModel = models.FirstOrDefault();
			return new AxisGraphModel.SeriesModel(name, color, _v2Cache.ToArray())
			{
				PlotType = firstModel.PlotType,
				OverridePlotDirection = firstModel.OverridePlotDirection
			};
		}
	}

	/// <summary>
	/// Gives each series that shares one name a rising alpha.
	/// </summary>
	public class AlphaStep
	{
		public readonly string SeriesName;
		private float _alpha;
		
		private readonly bool _useAlphaStep;
		private readonly float _startAlpha;
		private readonly float _alphaStepValue;

		/// <summary>
		/// Returns the current alpha and then moves it on; a name with a single series always reads
		/// 1.
		/// </summary>
		public float Alpha
		{
			get
			{
				var ret = _alpha;
				_alpha = _useAlphaStep ? _alpha + _alphaStepValue : 1f;
				return ret;
			}
		}

		public AlphaStep(string name, int numSeries)
		{
			SeriesName = name;
			_useAlphaStep = numSeries > 1;
			var totalTransparency = GraphTools.GetMaxTransparencyBlend(numSeries);
			// Worked case: 3 series give a blend of 0.5, a step of about 0.167 and a start of 0.5,
			// so the reads are 0.5, 0.667 and 0.833.
			_alphaStepValue = totalTransparency / numSeries;
			_startAlpha = 1-totalTransparency;
			ResetAlpha();
		}

		public void ResetAlpha() => 
			_alpha = _useAlphaStep ? _startAlpha : 1f;
	}
}
