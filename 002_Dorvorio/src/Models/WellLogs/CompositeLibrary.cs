/*
 * Builds the fixed catalog of well-log composite items and locked combos, and resolves symbols
 * back to items. Every property here returns a fresh instance on each read, so callers must
 * compare by symbol or by the Name-based equality, not by reference. When locked scales are given,
 * TryParse first tries locked combos, including an ad-hoc combo built from a comma-separated list
 * of resistivity symbols, and only then falls back to the plain catalog. The locked combos share
 * one plot setup: left alignment, line plot and a grid interval of 100. They differ in selection,
 * scales and scale type.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
	public class CompositeLibrary
	{
		/// <summary>
		/// Lists the nine single items before the five locked combos. A combo's Symbol is its
		/// joined symbols, such as "RDEP, RMED, RSHA, RMIC", and a single-curve combo's Symbol is
		/// that curve's symbol, so a search for "GR" reaches the plain GammaRay first.
		/// </summary>
		public static CompositeItem[] All
		{
			get
			{
				return new CompositeItem[]
				{
					GammaRay, Caliper, Density, Neutron, Sonic, DeepResistivity, MediumResistivity, ShallowResistivity, MicroResistivity,
					LockedCaliper, LockedGammaRay, LockedDenNau, LockedResistivities, LockedSonic
				};
			}
		}

		public static ComboCompositeItem[] AllLocked { get
		{
			return new[]
			{
				LockedCaliper, LockedGammaRay, LockedDenNau, LockedResistivities, LockedSonic
			};
		}}

		public static CompositeItem GammaRay { get { return new CompositeItem("Gamma ray", "GR", Color.black); } }
		public static CompositeItem Caliper { get { return new CompositeItem("Caliper", "CALI", Color.grey); } }
		public static CompositeItem Density { get { return new CompositeItem("Density", "DEN", ColorTools.ToUnityColor(225,  85,  84)); } }
		public static CompositeItem Neutron { get { return new CompositeItem("Neutron", "NEU", ColorTools.ToUnityColor( 77, 134, 224)); } }
		public static CompositeItem Sonic { get { return new CompositeItem("Sonic", "SONIC", ColorTools.ToUnityColor(244, 188,  41)); } }
		public static CompositeItem DeepResistivity { get { return new CompositeItem("Deep resistivity", "RDEP", ColorTools.FromHex("#62C14F")); } }
		public static CompositeItem MediumResistivity { get { return new CompositeItem("Medium resistivity", "RMED", Color.cyan); } }
		public static CompositeItem ShallowResistivity { get { return new CompositeItem("Shallow resistivity", "RSHA", Color.magenta); } }
		public static CompositeItem MicroResistivity { get { return new CompositeItem("Micro resistivity", "RMIC", Color.black); } }

		public static bool TryParse(string symbol, FloatRange[] lockedScales, out CompositeItem element)
		{
			// With locked scales present, as HasContent judges them, combos are tried first;
			// otherwise only the plain catalog below is searched.
			if (lockedScales.HasContent())
			{
				#region All-In-One Resistivity
				// Example: "RDEP, RMED" splits on commas into RDEP and RMED. Both are
				// resistivities, so each is parsed through the recursion with null scales, which
				// goes straight to the catalog, and the two are wrapped by ResistivityBase. A mix
				// such as "GR, RDEP" falls through to the locked-combo search.
				if (symbol.Contains(", "))
				{
					var symbols = symbol.Split(',').Select(s => s.Trim()).ToArray();
					if (symbols.All(IsResistivity))
					{
						IEnumerable<CompositeItem> LogItems()
						{
							foreach (var itemSymbol in symbols)
							{
								if (TryParse(itemSymbol, null, out var r))
									yield return r;
							}
						}

						var resistivities = ResistivityBase(LogItems().ToArray());
						if (resistivities != null)
						{
							element = resistivities;
							return true;
						}
					}
				}
				#endregion
				
				// Needs an exact joined-symbol match and the caller's scales equal to the combo's
				// locked scales under EqualsCollection. For example, "GR" with [0..150] yields
				// LockedGammaRay, while "GR" with other scales falls to the plain GammaRay.
				var res = AllLocked
					.FirstOrDefault(c => c.Symbol == symbol && c.PlotModel.LockedScales
						                     .EqualsCollection(lockedScales));
				if (res != null)
				{
					element = res;
					return true;
				}
			}

			// Fallback: the first catalog entry with this symbol. For a single symbol this is
			// always the plain item, because singles precede combos in All. A joined symbol such
			// as "NEU, DEN" can still return the locked combo here, with no scale check.
			element = All.FirstOrDefault(p => p.Symbol == symbol);
			if (element != null)
				return true;

			return false;
		}

		public static ComboCompositeItem LockedCaliper
		{
			get => new ComboCompositeItem(new PlotModelData
			{
				Selection = new []{ Caliper },
				LockedScales = new[] { new FloatRange(0, 20) },
				GridDepthIntervalUtmMeters = 100,
				Options = new PlotSettingsDto
				{
					Alignment = GraphAlignment.Left,
					GraphPlotType = GraphPlotType.Line,
					Scale = GraphScaleType.Linear,
				},
			});
		}

		public static ComboCompositeItem LockedGammaRay
		{
			get => new ComboCompositeItem(new PlotModelData
			{
				Selection = new[] { GammaRay },
				LockedScales = new[] { new FloatRange(0, 150) },
				GridDepthIntervalUtmMeters = 100,
				Options = new PlotSettingsDto
				{
					Alignment = GraphAlignment.Left,
					GraphPlotType = GraphPlotType.Line,
					Scale = GraphScaleType.Linear,
				},
			});
		}

		/// <summary>
		/// Neutron is placed before Density, so this combo's symbol is "NEU, DEN" and TryParse must
		/// receive exactly that string. The first locked range runs downward from 0.45 to -0.15.
		/// </summary>
		public static ComboCompositeItem LockedDenNau
		{
			get
			{
				var densityCombo = new PlotModelData
				{
					Selection = new[] {Neutron, Density},
					// WARNING: Actual ranges for curves are:
					//  - Neutron: 0.45, -0.15,
					//  - Density: 1.95, 2.95

					LockedScales = new[] {new FloatRange(0.45f, -0.15f), new FloatRange(1.95f, 2.95f)},
					GridDepthIntervalUtmMeters = 100,
					Options = new PlotSettingsDto
					{
						Alignment = GraphAlignment.Left,
						GraphPlotType = GraphPlotType.Line,
						Scale = GraphScaleType.Linear
					}
				};
				
				return new ComboCompositeItem(densityCombo);
			}
		}

		public static ComboCompositeItem LockedResistivities
		{
			get
			{ 
				var resistivitiesCombo = new PlotModelData
				{
					Selection = new[] {DeepResistivity, MediumResistivity, ShallowResistivity, MicroResistivity},
					LockedScales = new[] { new FloatRange(0.2f, 2000f) },
					GridDepthIntervalUtmMeters = 100,
					Options = new PlotSettingsDto
					{
						Alignment = GraphAlignment.Left,
						GraphPlotType = GraphPlotType.Line,
						Scale = GraphScaleType.Logarithmic
					}
				};
				return new ComboCompositeItem(resistivitiesCombo);
			}
		}

		public static ComboCompositeItem LockedSonic
		{
			get
			{
				var combo = new PlotModelData
				{
					Selection = new[] { Sonic },
					LockedScales = new[] { new FloatRange(140, 40) },
					GridDepthIntervalUtmMeters = 100,
					Options = new PlotSettingsDto
					{
						Alignment = GraphAlignment.Left,
						GraphPlotType = GraphPlotType.Line,
						Scale = GraphScaleType.Linear
					}
				};

				return new ComboCompositeItem(combo);
			}
		}

		/// <summary>
		/// Builds the same locked, logarithmic resistivity setup as LockedResistivities, but with
		/// any given items. The combo's name and symbol are whatever those items join to.
		/// </summary>
		public static ComboCompositeItem ResistivityBase(params CompositeItem[] items)
		{
			var resistivitiesCombo = new PlotModelData
			{
				Selection = items,
				LockedScales = new[] { new FloatRange(0.2f, 2000f) },
				GridDepthIntervalUtmMeters = 100,
				Options = new PlotSettingsDto
				{
					Alignment = GraphAlignment.Left,
					GraphPlotType = GraphPlotType.Line,
					Scale = GraphScaleType.Logarithmic
				}
			};
			return new ComboCompositeItem(resistivitiesCombo);
		}

		/// <summary>
		/// True only for RDEP, RMED, RSHA or RMIC, compared exactly, with no trimming or case
		/// folding.
		/// </summary>
		public static bool IsResistivity(string symbol) =>
			new[]
			{
				DeepResistivity, MediumResistivity, ShallowResistivity, MicroResistivity
			}.FirstOrDefault(r => r.Symbol == symbol) != null;

		/// <summary>
		/// A linear scan of All that returns the first exact symbol match, or null. Unlike TryParse
		/// it never looks at locked scales, so a single symbol resolves to the plain item.
		/// </summary>
		public static CompositeItem ParseBySymbol(string symbol)
		{
			foreach (var item in All)
				if (item.Symbol == symbol)
					return item;

			return null;
		}
	}
}
