/*
 * Filters a TMP input field so it keeps only digits and at most one decimal point, and treats
 * commas as points. On the first edit, a DecimalNumber field is switched to Standard and filtered
 * here from then on, while any other field type drops the listener.
 */
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Utility
{
  public class TMPInputFieldDecimalConverter : MonoBehaviour
  {
    private TMP_InputField inputField;
    private bool limitToDecimal;

    void Start()
    {
      inputField = GetComponent<TMP_InputField>();
      inputField.onValueChanged.AddListener(OnInputValueChanged);
    }

    void OnInputValueChanged(string newValue)
    {
      if (!limitToDecimal)
      {
        if (inputField.contentType == TMP_InputField.ContentType.DecimalNumber)
        {
          inputField.contentType = TMP_InputField.ContentType.Standard;
          limitToDecimal = true;
        }
        else
        {
          inputField.onValueChanged.RemoveListener(OnInputValueChanged);
          return;
        }
      }

      newValue = newValue.Replace(',', '.');

      var validValue = "";
      var hasDecimalPoint = false;
      // For example, "1,2.3a" becomes "1.2.3a" and then "1.23". The second point, letters and
      // signs are dropped.
      foreach (var c in newValue)
      {
        if (char.IsDigit(c))
        {
          validValue += c;
        }
        else if (c == '.' && !hasDecimalPoint)
        {
          validValue += c;
          hasDecimalPoint = true;
        }
      }

      inputField.text = validValue;
    }
  }
}
