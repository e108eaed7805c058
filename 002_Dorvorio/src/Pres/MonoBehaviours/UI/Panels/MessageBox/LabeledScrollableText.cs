/*
 * Wraps a labeled element inside a scroll view. Label and ContentText read and write the inner
 * label and text components directly, and SetTheme styles the labeled element first, then the
 * scroll rect, with the same UI style.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.MessageBox
{
  public class LabeledScrollableText : MonoBehaviour
  {
    [SerializeField] private Components.LabeledElement _labeledElement;
    [SerializeField] private ScrollRect _scrollRect;

    public TMP_Text LabelElement => _labeledElement.LabelElement;
    public TMP_Text TextElement => _labeledElement.Text;

    public string Label
    {
      get => _labeledElement.Label;
      set => _labeledElement.Label = value;
    }

    public string ContentText
    {
      get => TextElement.text;
      set => TextElement.text = value;
    }

    public void SetTheme(IUiStyle style)
    {
      _labeledElement.SetTheme(style);
      
      ComponentStyling.StyleScrollRect(_scrollRect, style);
    }
  }
}
