/*
 * Shows currency values in three text fields, which are cleared at start. Only success events
 * reach the display, and UpdateUi writes the received string into the USD field.
 */
#nullable enable

namespace Dorvorio.Pres.Temp.UI
{
    using System;

    using Newtonsoft.Json;

    using TMPro;

    using UnityEngine;

    public class CurrencyUi : MonoBehaviour
    {
        public TextMeshProUGUI UsdText;
        public TextMeshProUGUI NokText;
        public TextMeshProUGUI EurText;

        public event Action<string> OnSuccess;
        public event Action<string> OnFailure;

        private void Start()
        {
            // The handler is attached in Start, so a success raised before Start runs leaves the
            // text unchanged.
            OnSuccess += UpdateUi;

            UsdText.text = string.Empty;
            NokText.text = string.Empty;
            EurText.text = string.Empty;
        }

        public void GetCurrency()
        {

        }

        public void UpdateUi(string curr)
        {
            UsdText.text = curr;
        }
    }
}
