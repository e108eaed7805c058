/*
 * Row for one slide metadata entry, whose Add/Remove buttons and opacity show whether the entry is
 * on.
 */
using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui
{
    public class SlideMetaDataItem : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private TextMeshProUGUI _label;
        
        public Button AddButton;
        public Button RemoveButton;
        public CanvasGroup CanvasGroup;

        public void SetActive(bool isOn)
        {
            AddButton.gameObject.SetActive(!isOn);
            RemoveButton.gameObject.SetActive(isOn);
            // DOTween fades the row over 0.2 seconds, to full opacity when on and to half opacity
            // when off, so off rows stay visible.
            CanvasGroup.DOFade(isOn ? 1 : 0.50f, 0.2f);
        }

        public void SetTheme(IUiStyle style)
        {
            _image.color = style.IconColor;
            _label.StyleTextKeepSize();
            AddButton.StyleSelectable(style);
            RemoveButton.StyleSelectable(style);
        }
    }
}
