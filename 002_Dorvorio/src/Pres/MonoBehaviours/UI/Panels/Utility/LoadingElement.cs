/*
 * Spins a loading icon by turning its first child 45 degrees about the forward axis every frame,
 * so the speed follows the frame rate. SetTheme colors the background and the icon.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Utility
{
  public class LoadingElement : MonoBehaviour
  {
    private float RotateDegrees => 45f;

    public RectTransform Icon => transform.GetChild(0).RectTr();
    
    private Image Bg => GetComponent<Image>();

    public void Update()
    {
      Icon.Rotate(Vector3.forward * RotateDegrees);
    }

    public void SetTheme(IUiStyle style)
    {
      Bg.color = style.UiMedium;
      Icon.GetComponent<Image>().color = style.IconColor;
    }
  }
}
