/*
 * A separate component type that behaves exactly like Unity's UI Image, since it adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class MaskableMaterialImage : Image
    {
    }
}
