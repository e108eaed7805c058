using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// UiSetupProvider's object factories written on the object's name.
    /// </summary>
    public static class UiSetupExtensions
    {
        /// <summary>
        /// A new GameObject with this name and a RectTransform, under the parent (the scene root
        /// when null).
        /// </summary>
        public static RectTransform NewRectTransformObject(this string name, RectTransform parent = null)
        {
            return UiSetupProvider.NewRectTransformObject(name, parent);
        }
    }
}
