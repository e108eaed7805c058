/*
 * Keeps, for one color section, a dictionary from attribute value names to OverrideColor stacks,
 * each a list of RGB colors plus a selected index. Reads fall back to mid gray RGB(120,120,120)
 * when a name is absent. Adding a color appends it to its stack and selects it. A new stack is
 * first seeded with the color ColorManager reports, unless that color equals the gray fallback.
 * Cloud entries are added only under names not already present, compared ignoring case, and start
 * with index 0 selected.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
	public class ColorMap
	{
		private Dictionary<string, OverrideColor> _colorValues;
		/// <summary>
		/// Built anew on each read and compared with Equals against ColorManager results to tell a
		/// real layer color from the fallback.
		/// </summary>
		private static RGB FallbackGrayColor => new RGB(120, 120, 120);

		public ColorMap(Dictionary<string, OverrideColor> colorValue)
		{
			_colorValues = colorValue;
		}

		public RGB GetColor(string attributeValue)
		{
			RGB color = FallbackGrayColor;
			if (_colorValues.TryGetValue(attributeValue, out OverrideColor stack))
			{
				// Returns the entry SelectedIndex points at, so a stack [red, blue] with
				// SelectedIndex 1 yields blue.
				color = stack.OverrideColors[stack.SelectedIndex];
			}
			return color;
		}
		
		public List<RGB> GetColorCollection(string attributeValue)
		{
			List<RGB> collection = new List<RGB>();
			if (_colorValues.TryGetValue(attributeValue, out OverrideColor stack))
			{
				// The stored list itself is returned rather than a copy, so adding to the result
				// changes the stack.
				collection = stack.OverrideColors;
			}
			return collection;
		}
		
		public string[] GetSectionElementNames()
		{
			return _colorValues.Keys.ToArray();
		}

		public IEnumerable<OverrideColor> GetOverrideColorCollection()
		{
			return _colorValues.Values;
		}
		
		public void AddOverrideColor(string attributeColorName, string sectionElementName, Color overrideColor)
		{
			if (_colorValues.ContainsKey(sectionElementName))
			{
				// A color already in the stack is ignored, and SelectedIndex keeps its current
				// value.
				if (_colorValues[sectionElementName].OverrideColors.Contains(overrideColor.ToRbg()))
				{
					return;
				}
				_colorValues[sectionElementName].OverrideColors.Add(overrideColor.ToRbg());
				// The new color becomes the selection: a stack of 2 grows to 3 and SelectedIndex
				// becomes 2.
				_colorValues[sectionElementName].SelectedIndex = _colorValues[sectionElementName].OverrideColors.Count - 1;
			}
			else
			{
				List<RGB> overrideColorList = new List<RGB>();
				var layerColor = Singleton<ColorManager>.Instance.GetColor(attributeColorName, sectionElementName);
				// If ColorManager returns the gray fallback, the new stack holds only the custom
				// color, at index 0.
				if (!layerColor.Equals(FallbackGrayColor))
				{
					overrideColorList.Add(layerColor);
				}
				overrideColorList.Add(overrideColor.ToRbg());
				_colorValues.Add(sectionElementName, new OverrideColor(overrideColorList, overrideColorList.Count-1, System.Guid.NewGuid()));
			}
		}

		public void AddOverrideColorFromCloud(OverrideColorDto overrideColorDto)
		{
			if (_colorValues.Keys.Contains(overrideColorDto.AttributeValueName, System.StringComparer.OrdinalIgnoreCase))
			{
				return;
			}
			_colorValues.Add(overrideColorDto.AttributeValueName, 
				new OverrideColor(overrideColorDto.OverrideColors, 0, overrideColorDto.ContentId));
		}
		
		public void SetOverrideColorIndex(string sectionElementName, RGB selectedColor)
		{
			int index = 0;
			// Each match overwrites SelectedIndex, so the last matching position wins; with no
			// match the index is left as it was.
			foreach (var color in _colorValues[sectionElementName].OverrideColors)
			{
				if (color.Equals(selectedColor))
				{
					_colorValues[sectionElementName].SelectedIndex = index;
				}
				index++;
			}
		}

		public Color GetDefaultColor(string sectionElementName)
		{
			if (!_colorValues.ContainsKey(sectionElementName))
			{
				return Color.gray;
			}
			// Reading the default also resets the selection to the first stack entry.
			_colorValues[sectionElementName].SelectedIndex = 0;
			return _colorValues[sectionElementName].OverrideColors.FirstOrDefault().ToUnityColor();
		}
	}
}
