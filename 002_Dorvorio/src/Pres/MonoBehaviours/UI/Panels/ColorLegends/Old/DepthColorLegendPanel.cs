/*
 * Builds a two-column depth legend. It first destroys the previous entries, then adds a text label
 * to one vertical list and a colored image to the other for each named color.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends.Old
{
    public class DepthColorLegendPanel : AbstractColorLegend
    {
        public VerticalLayoutGroup LabelList;
        public VerticalLayoutGroup ColorList;

        public void Init(IEnumerable<INamedColor> namedColors)
        {
            GenerateLegend(namedColors);
        }
        
        public void GenerateLegend(IEnumerable<INamedColor> namedColors)
        {
            ClearLists();
            foreach (var namedColor in namedColors)
            { 
                // The label and the swatch are created in the same order, so row n of each list
                // belongs to the same color.
                var text = new GameObject(namedColor.Name);
                text.AddComponent<Text>().font = FontFactory.OpenSansRegular();
                text.GetComponent<Text>().text = namedColor.Name;
                text.transform.SetParent(LabelList.transform);
                
                var el = new GameObject(namedColor.Name + " color");
                el.AddComponent<Image>().color = namedColor.Color;
                el.transform.SetParent(ColorList.transform);
            }
        }

        void ClearLists()
        {
            // Destroy is deferred to the end of the frame, so the old children still sit beside
            // the new ones until then.
            foreach (Transform obj in LabelList.transform) Destroy(obj.gameObject);
            foreach (Transform obj in ColorList.transform) Destroy(obj.gameObject);
        }
    }
}
