/*
 * Exposes one inspector-assigned font asset, grouped under a wellbore font header.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class FontContainer : MonoBehaviour
    {
        [Header("NPD Wellbore Font:")] 
        public Font vGeoWlbFont;
    }
}
