/*
 * Base for canvases with a CanvasGroup: subclasses apply a UI style and can destroy their own
 * GameObject.
 */
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases {
  [RequireComponent(typeof(CanvasGroup))]
  public abstract class CanvasBase : MonoBehaviour {
    protected abstract void SetTheme(IUiStyle style);

    protected void DestroyCanvas() {
      Destroy(transform.gameObject);
    }
  }
}
