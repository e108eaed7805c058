/*
 * Serializable pairing of an icon GameObject with its Image parts, so both can be set in the Unity
 * inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    [Serializable]
    public struct CombinedIcon
    {
        public GameObject Icon;
        public Image[] GraphicParts;
    }
}
