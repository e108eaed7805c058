/*
 * Shows text that is copied to the clipboard on click, with a background that fades in on hover
 * and a short copied indicator. Start hooks up the click and the inherited hover callbacks, then
 * hides both faders at once. A click shows the indicator immediately and fades it out after half a
 * second.
 */
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class CopyTextElement : HoverHandler
    {
        [SerializeField]
        private Button _button = default!;
        [SerializeField]
        private FadeableElement _bgFader = default!;
        [SerializeField]
        private Image _copyIcon = default!;
        [SerializeField]
        private TMP_Text _text = default!;

        [Space]
        [SerializeField]
        private FadeableElement _copiedIndicatorFader = default!;

        [SerializeField]
        private TMP_Text _copiedHintText = default!;

        [SerializeField]
        private Image _copiedHintBg = default!;

        public string Text
        {
            get => _text.text;
            set => _text.text = value;
        }

        public bool Interactible
        {
            get => _button.interactable;
            set => _button.interactable = value;
        }

        [UsedImplicitly]
        private void Start()
        {
            _button.onClick.AddListener(OnClick);
            // The inherited hover callbacks drive the background fader, so the background shows
            // only while hovered.
            OnHoverEnter = _bgFader.Show;
            OnHoverExit = _bgFader.Hide;

            _bgFader.HideImmediate();
            _copiedIndicatorFader.HideImmediate();
        }

        public void SetTheme(IUiStyle style)
        {
            _button.SetSelectableColors(SelectableStyle.Standard, GraphicsContrast.None, ComponentStyling.GetSubGraphics(_button));
            _bgFader.GetComponent<Image>().color = style.Button;
            _copyIcon.color = style.IconColor;
            _text.StyleText(TextType.Regular);
            _copiedHintText.StyleText(TextType.Regular);
            _copiedHintBg.color = style.Button;
        }

        private void OnClick()
        {
            Text.CopyToClipboard();
            _copiedIndicatorFader.SetActiveImmediate(true);
            // The timer is registered with the current text as its id and fades the indicator out
            // 0.5 seconds after the click.
            InputHandler.Instance.CallTimerId(Text, 0.5f, () => _copiedIndicatorFader.Hide());
        }
    }
}
