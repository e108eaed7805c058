/*
 * Turns welltop metadata JSON into Welltop values, kept in one full list plus separate group and
 * formation lists. SetData parses, deduplicates by value equality, splits the list by level, then
 * raises OnDataUpdated. GetData picks one of the three lists by plot item type. Welltop colors are
 * looked up from ColorManager by name on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.NPD.Welltops;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
	public class Welltops : IWellMetadataObject
	{
		public class Welltop : IWelltop, IEquatable<Welltop>
		{
			public const string None = "None";

			public const string All = "All welltops";

			public string Name { get; }

			public float Top { get; }

			public float Base { get; }

			/// <summary>
			/// Null until Color is first read; after that it holds the ColorManager color for Name.
			/// </summary>
			private Color? _color;

			public FloatRange DepthRange => new FloatRange(Top, Base);

			public float MdThickness { get; }

			public WelltopLevel Level { get; }

			public Color Color
			{
				get
				{
					Color? color = _color;
					if (!_color.HasValue)
					{
						return (_color = ColorTools.ToUnityColor(Singleton<ColorManager>.Instance.GetWelltopColor(Name), 1f)).Value;
					}
					return color.GetValueOrDefault();
				}
			}

			public Welltop(Models.NPD.Welltops.IWelltop welltop)
				: this(welltop.Name, (float)welltop.Top, (float)welltop.Base, (float)welltop.MdThickness, welltop.Level)
			{
			}

			public Welltop(string name, float topDepth, float baseDepth, float mdThickness, string level)
			{
				Name = name;
				Top = topDepth;
				Base = baseDepth;
				MdThickness = mdThickness;
				// Level strings are matched case-sensitively. Any other value, null included,
				// leaves Level at its default, Formation, so such welltops are listed as
				// formations.
				switch (level)
				{
				case "FORMATION":
					Level = WelltopLevel.Formation;
					break;
				case "GROUP":
					Level = WelltopLevel.Group;
					break;
				case "MEMBER":
					Level = WelltopLevel.Member;
					break;
				}
			}

			/// <summary>
			/// Value equality over name, top, base, thickness and level. SetData relies on it
			/// through Contains to drop duplicate entries.
			/// </summary>
			public bool Equals(Welltop other)
			{
				if (other == null)
				{
					return false;
				}
				if (this == other)
				{
					return true;
				}
				if (Name == other.Name && Top.Equals(other.Top) && Base.Equals(other.Base) && MdThickness.Equals(other.MdThickness))
				{
					return Level == other.Level;
				}
				return false;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				if (this == obj)
				{
					return true;
				}
				if (obj.GetType() != GetType())
				{
					return false;
				}
				return Equals((Welltop)obj);
			}

			public override int GetHashCode()
			{
				// Combines the same fields compared in Equals, so equal welltops hash alike.
				return ((((((Name != null) ? Name.GetHashCode() : 0) * 397) ^ Top.GetHashCode()) * 397 ^ Base.GetHashCode()) * 397 ^ MdThickness.GetHashCode()) * 397 ^ (int)Level;
			}
		}

		public enum WelltopLevel
		{
			Formation,
			Group,
			Member
		}

		/// <summary>
		/// Shape of one JSON entry; Well and Id are read but not carried into the Welltop.
		/// </summary>
		public class WelltopDto
		{
			public string Name;

			public string Well;

			public float Top;

			public float Base;

			public float MdThickness;

			public string Level;

			public int Id;

			public Welltop ToObject()
			{
				return new Welltop(Name, Top, Base, MdThickness, Level);
			}
		}

		private readonly List<Welltop> _welltops = new List<Welltop>();

		private readonly List<Welltop> _groups = new List<Welltop>();

		private readonly List<Welltop> _formations = new List<Welltop>();

		public IEnumerable<Welltop> Groups => _groups;

		public IEnumerable<Welltop> Formations => _formations;

		public IEnumerable<Welltop> AllWelltops => _welltops;

		public PlotItemType Type => PlotItemType.Welltop;

		/// <summary>
		/// A new array is built on each access.
		/// </summary>
		public PlotItemType[] SubTypes => new PlotItemType[2]
		{
			PlotItemType.Group,
			PlotItemType.Formation
		};

		public string Source { get; private set; }
		public bool HasData => _welltops.HasContent();
		public Action OnDataUpdated;

		private readonly string _wellboreName;

		public Welltops()
		{
		}

		public Welltops(string wellboreName)
		{
			_wellboreName = wellboreName;
		}

		/// <summary>
		/// Any type other than Welltop, Group or Formation throws NotSupportedException.
		/// </summary>
		public IEnumerable<Welltop> GetData(PlotItemType itemType)
		{
			switch (itemType)
			{
			case PlotItemType.Welltop:
				return AllWelltops;
			case PlotItemType.Group:
				return Groups;
			case PlotItemType.Formation:
				return Formations;
			default:
				throw new NotSupportedException(itemType.ToString());
			}
		}

		public bool SetData(WellMetadata source)
		{
			// Source is set before parsing so the failure log can name it. The previous welltops
			// are cleared even if parsing then fails.
			Source = source.Source;
			_welltops.Clear();
			string json = source.Values.ToString();
			WelltopDto[] parsed = null;
			try
			{
				// First format: a bare JSON array of welltops.
				parsed = JsonConvert.DeserializeObject<WelltopDto[]>(json);
			}
			catch (Exception ex)
			{
				try
				{
					// Second format: a JSON object whose Stratigraphy entry holds the array. If
					// this also fails, only the first exception is logged and the list stays
					// empty.
					parsed = JsonConvert.DeserializeObject<WelltopDto[]>(JsonConvert.DeserializeObject<Dictionary<string, object>>(json)["Stratigraphy"].ToString());
				}
				catch (Exception)
				{
					Debug.LogError($"Failed parsing {Source} welltops. Tried 2 different parsing versions.\n{ex}");
				}
			}
			// A parse that yields null, such as the JSON literal null, is treated as no welltops.
			WelltopDto[] welltopDtos = parsed ?? new WelltopDto[0];
			foreach (WelltopDto welltopDto in welltopDtos)
			{
				Welltop welltop = welltopDto.ToObject();
				// Contains uses Equals, which makes this deduplication quadratic in the number of
				// entries.
				if (!_welltops.Contains(welltop))
				{
					_welltops.Add(welltop);
				}
			}
			// Sorting runs before OnDataUpdated so listeners see group and formation lists that
			// match the new full list.
			SortWelltops();
			OnDataUpdated?.Invoke();
			// Returns true even when both parse attempts failed.
			return true;
		}

		private void SortWelltops()
		{
			// The split lists are rebuilt from scratch on each call.
			_formations.Clear();
			_groups.Clear();
			foreach (Welltop welltop in _welltops)
			{
				switch (welltop.Level)
				{
				case WelltopLevel.Formation:
					_formations.Add(welltop);
					break;
				case WelltopLevel.Group:
					_groups.Add(welltop);
					break;
				case WelltopLevel.Member:
					// Member-level welltops are kept only in the full list.
					break;
				default:
					// An unknown level throws here, which aborts SetData before
					// OnDataUpdated runs.
					throw new ArgumentOutOfRangeException();
				}
			}
		}
	}
}
