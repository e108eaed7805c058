/*
 * Resolves display colors and abbreviations for stratigraphic names. LoadColors and
 * LoadAbbverations fill two static caches asynchronously from a web search, keyed by dataset type.
 * Until their callbacks run, the caches are empty and lookups fall through to other sources.
 * Without a dataset, color lookup walks a chain: cached dataset colors, ColorManager welltop
 * colors (with group and formation suffixes), a built-in table, and finally FallbackColor. With a
 * dataset, lookup goes to ColorManager for the ColorFacade id or to that dataset's cached set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.Colors;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
	public static class StratigraphyExtensions
	{
		/// <summary>
		/// Returns the ColorManager color of the first name that does not map to the fallback gray.
		/// If every name maps to gray, or the array is empty, the gray itself is returned.
		/// </summary>
		internal static RGB GetFirstWelltopColor(string[] names)
		{
			foreach (var color in names)
			{
				RGB rgb = Singleton<ColorManager>.Instance.GetWelltopColor(color);
				if (rgb.Equals(ColorManager.FallbackGrayColor))
					continue;
				return rgb;
			}
			return ColorManager.FallbackGrayColor;
		}

		//
		// Summary:
		//     Attempts to add a new color to a dictionary. The color name is used as a key,
		//     while the color is used as the value.
		//
		// Parameters:
		//   colorName:
		//     The name of the color to add
		//
		//   color:
		//     The color to associated with the name
		internal static void CheckAndAdd(Dictionary<string, Color> colorsSet, string colorName, Color color)
		{
			// Keys are stored lowercased and the first color seen for a name wins, so adding
			// "Tertiary" and then "TERTIARY" keeps only the first color.
			if (!colorsSet.ContainsKey(colorName.ToLower()))
			{
				colorsSet.Add(colorName.ToLower(), color);
			}
		}

		public const string ColorFacadeId = "ColorFacade";

		public const string GeologicalTimescaleId = "Geologic timescale";

		public const string BelnezaLithologyId = "BELNEZA Lithology";

		public const string BelnezaFaciesId = "BELNEZA Facies";

		public const string BelnezaEnvironmentsId = "BELNEZA Environments";

		/// <summary>
		/// Item types accepted as welltop plot sources by IsValidWelltopSource.
		/// </summary>
		public static readonly PlotItemType[] WelltopPlotTypes = new PlotItemType[17]
		{
			PlotItemType.Welltop,
			PlotItemType.Formation,
			PlotItemType.Group,
			PlotItemType.Chrono,
			PlotItemType.ChronoSystem,
			PlotItemType.ChronoSeries,
			PlotItemType.ChronoStage,
			PlotItemType.Litho,
			PlotItemType.LithoGroup,
			PlotItemType.LithoFormation,
			PlotItemType.Sequence,
			PlotItemType.SequenceSecond,
			PlotItemType.SequenceThird,
			PlotItemType.SequenceFourth,
			PlotItemType.Lithology,
			PlotItemType.Facies,
			PlotItemType.Environments
		};

		/// <summary>
		/// Last resort of TryGetStratigraphyColor and the starting value in GetStratigraphyColor.
		/// </summary>
		public static Color FallbackColor = ColorTools.ToUnityColor(255, 255, 234);

		/// <summary>
		/// Outer key is the Type string of the downloaded colors and the inner key is the
		/// lowercased color name. The whole cache is replaced on each successful LoadColors.
		/// </summary>
		private static Dictionary<string, Dictionary<string, Color>> Colors = new Dictionary<string, Dictionary<string, Color>>();

		/// <summary>
		/// Outer key is the dataset name as received. TryGetAbbreviation lowercases only the
		/// looked-up name, so inner keys match only if they are lowercase.
		/// </summary>
		private static Dictionary<string, Dictionary<string, string>> Abbverations = new Dictionary<string, Dictionary<string, string>>();

		public static Color SequenceColor = ColorTools.ToUnityColor(255, 255, 150);

		public static Color FaciesColor = ColorTools.ToUnityColor(232, 237, 255);

		public static Color EnvironmentsColor = ColorTools.ToUnityColor(233, 254, 180);

		/// <summary>
		/// Aliases applied only to the ColorManager step of TryGetStratigraphyColor. "Portlandian"
		/// is still looked up as "portlandian" in the cached and additional colors, but as
		/// "tithonian", "tithonian GP" and "tithonian FM" in ColorManager.
		/// </summary>
		private static Dictionary<string, string> _copyColors = new Dictionary<string, string>
		{
			{
				"portlandian",
				"tithonian"
			},
			{
				"ryazanian",
				"berrasian"
			},
			{
				"langebarn",
				"lange"
			}
		};

		/// <summary>
		/// Consulted only after both the cached dataset colors and ColorManager fail to give a
		/// color for the lowercased name.
		/// </summary>
		private static Dictionary<string, Color> _additionalColors = new Dictionary<string, Color>
		{
			{
				"tertiary",
				ColorTools.ToUnityColor(242, 249, 29)
			},
			{
				"upper triassic",
				ColorTools.ToUnityColor(189, 140, 195)
			},
			{
				"bl�lange",
				ColorTools.ToUnityColor(104, 176, 170)
			},
			{
				"grey beds",
				ColorTools.ToUnityColor(187, 176, 163)
			},
			{
				"ryazanian",
				ColorTools.ToUnityColor(140, 205, 96)
			},
			{
				"norian",
				ColorTools.ToUnityColor(214, 170, 211)
			},
			{
				"permian",
				ColorTools.ToUnityColor(240, 64, 40)
			},
			{
				"middle triassic",
				ColorTools.ToUnityColor(177, 104, 177)
			},
			{
				"lower triassic",
				ColorTools.ToUnityColor(125, 57, 153)
			},
			{
				"upper permian",
				ColorTools.ToUnityColor(251, 142, 120)
			},
			{
				"rhaetian",
				ColorTools.ToUnityColor(227, 185, 219)
			},
			{
				"carnian",
				ColorTools.ToUnityColor(201, 155, 203)
			},
			{
				"ladinian",
				ColorTools.ToUnityColor(201, 131, 191)
			},
			{
				"anisian",
				ColorTools.ToUnityColor(188, 117, 183)
			},
			{
				"portlandian",
				ColorTools.ToUnityColor(217, 241, 247)
			}
		};

		public static bool IsValidWelltopSource(this PlotSource source)
		{
			if (!source.IsEmpty)
			{
				return WelltopPlotTypes.Contains(source.ItemType);
			}
			return false;
		}

		/// <summary>
		/// Scans every cached dataset in dictionary order and takes the first one that contains the
		/// lowercased name, so a name present in two datasets resolves to whichever is enumerated
		/// first.
		/// </summary>
		private static bool TryGetFromColors(string colorName, out Color color)
		{
			foreach (Dictionary<string, Color> value in Colors.Values)
			{
				if (value.TryGetValue(colorName.ToLower(), out color))
				{
					return true;
				}
			}
			color = Color.white;
			return false;
		}

		/// <summary>
		/// Routes by dataset: "ColorFacade" goes to ColorManager, a loaded dataset name goes to its
		/// cached set, and an unknown name logs an error and falls back to the generic chain.
		/// </summary>
		public static bool TryGetColorFromDataset(string colorName, string dataset, out Color color)
		{
			if (dataset == "ColorFacade")
			{
				RGB welltopColor = Singleton<ColorManager>.Instance.GetWelltopColor(colorName);
				color = ColorTools.ToUnityColor(welltopColor, 1f);
				return !welltopColor.Equals(ColorManager.FallbackGrayColor);
			}
			if (Colors.TryGetValue(dataset, out var value))
			{
				// A loaded dataset that lacks the name returns false with color set to
				// default(Color). That value replaces the FallbackColor start value in
				// GetStratigraphyColor.
				return value.TryGetValue(colorName.ToLower(), out color);
			}
			Debug.LogError("Can't find a color-set with the name: " + dataset + ". ");
			return TryGetStratigraphyColor(colorName, out color);
		}

		/// <summary>
		/// Every path ends with result true, so callers can rely on color being set. The return
		/// value does not tell whether a specific match was found.
		/// </summary>
		public static bool TryGetStratigraphyColor(this string name, out Color color)
		{
			string lowerName = name.ToLower();
			if (_copyColors.TryGetValue(lowerName, out var value))
			{
				name = value;
			}
			bool result = TryGetFromColors(lowerName, out color);
			if (!result)
			{
				// Tries the plain name, then the name with " GP" and " FM" appended, keeping the
				// first one ColorManager knows.
				RGB rgb = GetFirstWelltopColor(new string[3]
				{
					name,
					name + " GP",
					name + " FM"
				});
				if (rgb.Equals(ColorManager.FallbackGrayColor))
				{
					color = ColorTools.RandomGrey();
					Debug.Log("Can't find a color for: " + name);
				}
				else
				{
					result = true;
					color = ColorTools.ToUnityColor(rgb, 1f);
				}
			}
			if (!result && _additionalColors.TryGetValue(lowerName, out color))
			{
				result = true;
			}
			if (!result)
			{
				color = FallbackColor;
				result = true;
			}
			return result;
		}

		public static Color GetStratigraphyColor(string name)
		{
			return GetStratigraphyColor(name, string.Empty);
		}

		public static Color GetStratigraphyColor(string name, string dataset)
		{
			Color color = FallbackColor;
			// A null or whitespace-only dataset selects the generic chain instead of a dataset
			// lookup.
			if (!dataset.IsNullOrWhitespace())
			{
				TryGetColorFromDataset(name, dataset, out color);
			}
			else
			{
				TryGetStratigraphyColor(name, out color);
			}
			return color;
		}

		/// <summary>
		/// The dataset key is matched exactly while the name is lowercased. A miss in either leaves
		/// abbveration empty and returns false.
		/// </summary>
		public static bool TryGetAbbreviation(this string name, string dataset, out string abbveration)
		{
			if (Abbverations.TryGetValue(dataset, out Dictionary<string, string> value) && value.TryGetValue(name.ToLower(), out abbveration))
			{
				return true;
			}
			abbveration = string.Empty;
			return false;
		}

		public static void LoadColors()
		{
			// The query names ColorRGB content together with the timescale and BELNEZA dataset
			// types, matching the string constants above.
			SearchFilterDto searchFilter = new SearchFilterDto(new QueryParameterDto[] { new QueryParameterDto("AND", "ContentType", "=", "ColorRGB"), new QueryParameterDto("AND", "Type", "=", "Geologic timescale"), new QueryParameterDto("OR", "Type", "=", "BELNEZA Lithology"), new QueryParameterDto("OR", "Type", "=", "BELNEZA Facies"), new QueryParameterDto("OR", "Type", "=", "BELNEZA Environments") });
			SessionManager.Instance.WebClient.Search(searchFilter, delegate(HTTPRequest req, HTTPResponse res)
			{
				if (res.IsSuccess)
				{
					GetColorRgbsModelDto getColorRgbsModelDto = JsonConvert.DeserializeObject<GetColorRgbsModelDto>(res.DataAsText);
					// Colors is cleared only once a successful response arrives, so a failed
					// request leaves the previously loaded sets in place.
					Colors.Clear();
					// Results are grouped by Type, with one dictionary per distinct Type. Each
					// dictionary is filled through CheckAndAdd, so duplicate names within a type
					// keep their first color.
					string[] typeNames = getColorRgbsModelDto.result.Select((ColorRgbDto x) => x.Type).Distinct().ToArray();
					foreach (string typeName in typeNames)
					{
						Dictionary<string, Color> dictionary = new Dictionary<string, Color>();
						ColorRgbDto[] typeColors = getColorRgbsModelDto.result.Where((ColorRgbDto x) => x.Type.Equals(typeName)).ToList().ToArray();
						foreach (ColorRgbDto colorRgbDto in typeColors)
						{
							string colorName = colorRgbDto.Name;
							Color color = ColorTools.ToUnityColor(colorRgbDto.Color, 1f);
							CheckAndAdd(dictionary, colorName, color);
						}
						Colors.Add(typeName, dictionary);
					}
				}
				else
				{
					Debug.LogError(res.FormatMessage());
				}
			});
		}

		public static void LoadAbbverations()
		{
			SearchFilterDto searchFilter = new SearchFilterDto(new QueryParameterDto[] { new QueryParameterDto("AND", "ContentType", "=", "Abbreviation") });
			SessionManager.Instance.WebClient.Search(searchFilter, delegate(HTTPRequest req, HTTPResponse res)
			{
				if (res.IsSuccess)
				{
					// Also cleared only on success. Dictionary.Add throws if the response repeats
					// a Name, which leaves the cache partly filled.
					Abbverations.Clear();
					AbbreviationsDto[] abbreviationsDtos = JsonConvert.DeserializeObject<AbbreviationsDto[]>(res.GetDataModelResultToJsonString());
					foreach (AbbreviationsDto abbreviationsDto in abbreviationsDtos)
					{
						Abbverations.Add(abbreviationsDto.Name, abbreviationsDto.Abbreviations);
					}
				}
				else
				{
					Debug.LogError(res.FormatMessage());
				}
			});
		}
	}
}
