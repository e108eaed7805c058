/*
 * Displays one slide meta row: an icon, a name label and the text of the attached meta. It dims
 * its content when nothing is attached and fades an options arrow in while the pointer is over it.
 * InitBase sets up the content fader and hides the arrow, so it should run before
 * SetAttachedMetaLabel toggles that fader. SetTheme recolours the icons and restyles both labels.
 * Other code reaches the row's transform, event trigger, attached label rect and tooltip rect
 * through the public properties.
 */
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui
{
    public class SlideMetaItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _rectTr;

        [SerializeField] private Button _button;
        [SerializeField] private FadeableElement _contentFader;

        [Space]
        [SerializeField] private Image _infoIcon;
        [SerializeField] private RectTransform _infoTooltipRectTr;

        [Space]
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _metaNameLabel;
        [SerializeField] private TMP_Text _attachedMetaLabel;
        [SerializeField] private Image _selectMetaIcon;
        [SerializeField] private FadeableElement _optionsArrowFader;

        private EventTrigger _selectMetaTrigger;

        /// <summary>
        /// Both accessors fetch their component once through EnsureComponent and then reuse the
        /// value cached in the backing field.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.EnsureComponent<RectTransform>());
        public EventTrigger SelectMetaTrigger => (_selectMetaTrigger ?? (_selectMetaTrigger = gameObject.EnsureComponent<EventTrigger>()));
        public RectTransform SettingsTarget => _attachedMetaLabel.rectTransform;
        public RectTransform InfoTooltipRectTr => _infoTooltipRectTr;

        public void InitBase() {
            // A hidden content fader sits at half alpha instead of vanishing, so a row without
            // data stays readable but faded.
            _contentFader.HiddenAlpha = 0.5f;
            _contentFader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;

            _optionsArrowFader.HideImmediate();
        }

        public void SetTheme(IUiStyle style) {
            _button.SetSelectableColors(SelectableStyle.Dark);
            // Clearing the sprite leaves the colours set by SetSelectableColors as the button's
            // only look.
            _button.image.sprite = null;

            _infoIcon.color = style.IconColor;

            _icon.color = style.IconColor;
            _metaNameLabel.StyleText(TextType.Regular);
            _attachedMetaLabel.StyleText(TextType.Regular);
            _selectMetaIcon.color = style.IconColor;
        }

        public void SetAttachedMetaLabel(string text, bool hasData)
        {
            _attachedMetaLabel.text = text;
            _contentFader.SetVisible(hasData);
            // With hasData false the label turns italic as well as faded, marking the text as a
            // placeholder rather than a real value.
            _attachedMetaLabel.fontStyle = hasData ? FontStyles.Normal : FontStyles.Italic;
        }

        /// <summary>
        /// The arrow starts hidden from InitBase, appears on hover and hides again on exit.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) {
            _optionsArrowFader.SetVisible(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            _optionsArrowFader.SetVisible(false);
        }
    }
}
