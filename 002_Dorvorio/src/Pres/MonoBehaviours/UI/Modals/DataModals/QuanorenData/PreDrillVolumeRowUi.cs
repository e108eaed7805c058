/*
 * Fills one table row with a volume's name, Mboe and Cos strings, appends it after its siblings
 * and styles all three labels as menu text.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using static Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData.Licence.VelvotiaLicenceModel;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData
{
    public class PreDrillVolumeRowUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first access and caches it.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private TMP_Text _nameLabel;
        [SerializeField] private TMP_Text _mboeText;
        [SerializeField] private TMP_Text _cosText;
        
        public PreDrillVolumeRowUi Init(PreDrillVolume model)
        {
            // Names the object after its three values; for example, name "A", Mboe "12" and Cos
            // "0.3" give "A, 12, 0.3".
            gameObject.name = string.Join(", ", model.Name, model.Mboe, model.Cos);

            _nameLabel.text = model.Name;
            _mboeText.text = model.Mboe;
            _cosText.text = model.Cos;

            // Moves the row to the end of its parent, so rows appear in the order Init is called.
            RectTr.SetAsLastSibling();

            _cosText.StyleText(TextType.Menu);
            SetTheme(null);
            
            return this;
        }

        /// <summary>
        /// The style argument is not read, which is why Init can pass null.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            new TMP_Text[] { _nameLabel, _mboeText, _cosText }.StyleText(TextType.Menu);
        }
    }
}
