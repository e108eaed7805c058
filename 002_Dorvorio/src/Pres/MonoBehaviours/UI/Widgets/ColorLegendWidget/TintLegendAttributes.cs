/*
 * Holds, for one map sub layer, the header text and the on-screen values per color section that
 * feed its tint legend item. The constructor seeds a single empty section, and AddLegendValues
 * adds only to sections that already exist, logging an error otherwise, so values collect under
 * that seeded section name only.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Layers;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget
{
    public class TintLegendAttributes
    {
        public Dictionary<string, HashSet<string>> TintVisibleAttributes;
        public string TintHeaderName;
        public MapObjectSubLayer SubLayer;

        public TintLegendAttributes(MapObjectSubLayer subLayer, string colorSectionName)
        {
            SubLayer = subLayer;

            TintVisibleAttributes = new Dictionary<string, HashSet<string>> { { colorSectionName, new HashSet<string>() } };
        }
        public void AddLegendValues(string sectionName, string legendValues)
        {
            if (!TintVisibleAttributes.TryGetValue(sectionName, out var visibleValues))
            {
                Debug.LogError("TintVisibleAttributes does not contain the section name");
                return;
            }

            if (visibleValues.Contains(legendValues))
            {
                return;
            }
            visibleValues.Add(legendValues);
        }
    }
}
