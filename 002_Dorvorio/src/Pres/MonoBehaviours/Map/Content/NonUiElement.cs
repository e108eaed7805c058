/*
 * Makes a GameObject non-interactive: on Awake, any Graphic on it stops being a raycast target, so
 * pointer input passes through.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  public class NonUiElement : MonoBehaviour
  {
    public bool IsActive { get; set; } = true;

    [UsedImplicitly]
    void Awake()
    {
      var graphic = GetComponent<Graphic>();
      if (graphic) graphic.raycastTarget = false;
    }
  }
}
