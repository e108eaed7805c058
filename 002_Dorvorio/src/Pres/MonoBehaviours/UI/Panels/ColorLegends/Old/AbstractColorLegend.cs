/*
 * Base MonoBehaviour for the depth legend, holding private attribute-name and name-to-color
 * fields.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends.Old
{
    public class AbstractColorLegend : MonoBehaviour
    {
        string _legendAttributeName;
        Dictionary<string, Color> _legendValues;
    }
}
