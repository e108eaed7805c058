/*
 * Groups ColorMaps by color section name, such as an attribute color name, and routes new colors
 * to the right map. Local custom colors and cloud DTOs both create a section's map on first use
 * and otherwise delegate to ColorMap. Section lookups compare names with current culture and
 * ignore case. The gray RGB(120,120,120) check mirrors ColorMap, so a new section's first stack is
 * seeded with the existing layer color only when one is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
    public class ColorScheme
    {
        private Dictionary<string, ColorMap> _colorSectionDictionary;
        private static RGB FallbackGrayColor => new RGB(120, 120, 120);

        public ColorScheme(Dictionary<string, ColorMap> colorSectionDictionary)
        {
            _colorSectionDictionary = colorSectionDictionary;
        }
        
        private IEnumerable<string> GetSectionNames()
        {
            return _colorSectionDictionary.Keys.ToArray();
        }

        public bool TryGetColorScheme(string attribute)
        {
            // Despite its name, this only reports whether a section with this name exists,
            // comparing with current culture and ignoring case.
            return GetSectionNames().Any(section => string.Equals(section, attribute, StringComparison.CurrentCultureIgnoreCase));
        }
        
        public ColorMap GetColorMap(string colorSectionName)
        {
            // Returns null when no matching section exists, so callers must check before use.
            return TryGetColorScheme(colorSectionName)
                ? _colorSectionDictionary[colorSectionName]
                : null;
        }

        public void AddToColorSectionDictionary(string attributeColorName, string selectedAttributeValue, Color customColor)
        {
            // The first color for a section builds its map here with a single stack, while later
            // colors go through ColorMap.AddOverrideColor, which also ignores duplicates.
            if (!TryGetColorScheme(attributeColorName))
            {
                List<RGB> overrideColorList = new List<RGB>();
                var layerColor = Singleton<ColorManager>.Instance.GetColor(attributeColorName, selectedAttributeValue);
                // Example: with layer color (10,20,30) and a custom red, the list becomes
                // [(10,20,30), red] and SelectedIndex is 1.
                if (!layerColor.Equals(FallbackGrayColor))
                {
                    overrideColorList.Add(layerColor);
                }
                overrideColorList.Add(customColor.ToRbg());
                
                Dictionary<string, OverrideColor> colorValue = new Dictionary<string, OverrideColor>()
                {
                    { selectedAttributeValue, new OverrideColor(overrideColorList, overrideColorList.Count-1, System.Guid.NewGuid()) }
                };

                _colorSectionDictionary.Add(attributeColorName, new ColorMap(colorValue));
            }
            else
            {
                _colorSectionDictionary[attributeColorName].AddOverrideColor(attributeColorName, selectedAttributeValue, customColor);
            }
        }

        public void AddOverrideColorFromCloud(OverrideColorDto overrideColorDto)
        {
          if (!TryGetColorScheme(overrideColorDto.AttributeName))
          {
              // A section first seen from the cloud starts with its stack's index 0 selected and
              // keeps the DTO's ContentId rather than a new Guid.
              Dictionary<string, OverrideColor> colorValue = new Dictionary<string, OverrideColor>
              {
                  { overrideColorDto.AttributeValueName, new OverrideColor(overrideColorDto.OverrideColors, 0, overrideColorDto.ContentId) }
              };
              _colorSectionDictionary.Add(overrideColorDto.AttributeName, new ColorMap(colorValue));
          }
          else
          {
              _colorSectionDictionary[overrideColorDto.AttributeName].AddOverrideColorFromCloud(overrideColorDto);
          }
        }
    }
}
