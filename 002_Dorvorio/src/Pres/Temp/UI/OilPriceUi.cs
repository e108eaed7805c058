/*
 * Defines an oil price record and a panel that shows it. Success events carry an OilPrice, whose
 * formatted text and creation date fill the two text fields, which are cleared at start.
 */
namespace Dorvorio.Pres.Temp.UI
{
    using System;

    using IO.API;

    using TMPro;

    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Plain data holder. Formatted is displayed exactly as given, so any rounding or currency sign
    /// must already be part of it.
    /// </summary>
    public class OilPrice
    {
        public double Price { get; set; }
        public string Formatted { get; set; }
        public string Currency { get; set; }
        public string Code { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class OilPriceUi : MonoBehaviour
    {
        public TextMeshProUGUI PriceText;
        public TextMeshProUGUI TimeStampText;

        public event Action<OilPrice> OnSuccess;
        public event Action<string> OnFailure;

        private void Start()
        {
            // Subscribing in Start means a success raised before Start does not update the panel.
            OnSuccess += UpdateUi;

            PriceText.text = String.Empty;
            TimeStampText.text = String.Empty;
        }

        public void GetOilPrice()
        {

        }

        public void UpdateUi(OilPrice price)
        {
            PriceText.text = price.Formatted;
            // ToShortDateString follows the current culture, so the same date can appear in
            // different orders on different machines, and the time of day is dropped.
            TimeStampText.text = price.CreatedAt.ToShortDateString();
        }
    }
}
