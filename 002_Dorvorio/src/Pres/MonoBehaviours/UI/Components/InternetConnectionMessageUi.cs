/*
 * Shows a connection-lost banner driven by NetworkHandler events. BaseInit hides it at once,
 * subscribes to connection lost and reconnected, and adds a spinner animation. Showing fades the
 * banner in and scales it to 1; hiding fades it out and shrinks it to 0.6, both scale changes
 * taking 0.2 seconds.
 */
using DG.Tweening;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class InternetConnectionMessageUi : MonoBehaviour
    {
        [SerializeField] private FadeableElement _fader = default;
        [SerializeField] private Image _bg = default;
        [SerializeField] private TMP_Text _text = default;
        [SerializeField] private Image _spinner = default;
        [SerializeField] private Image _border = default;

        public void BaseInit()
        {
            _fader.HideImmediate();
            // The lambdas are never removed, so each BaseInit call adds another pair of handlers.
            NetworkHandler.OnReconnected += () => SetVisible(false);
            NetworkHandler.OnConnectionLost += () => SetVisible(true);

            _spinner.EnsureComponent<SpinnyIcon>();
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMedium;
            _border.color = style.UiBorderColor;
            _text.StyleText(TextType.Regular, null);
            _spinner.color = style.IconColor;
        }
        
        private void SetVisible(bool visible)
        {
            _fader.SetVisible(visible);
            gameObject.RectTr().DOScale(visible ? 1 : 0.6F, 0.2F).SetEase(Ease.InOutBack);
        }
    }
}
