/*
 * Drives an attribution strip with three parts: a logo button that opens a website, a disclaimer
 * panel that expands on hover, and a copyable contact email. InitBase wires hover handling once
 * and leaves the logo and email disabled until InitLinks supplies the URL, disclaimer text and
 * address. These come either from the caller or from the licence manager's asynchronous property
 * request. SetTheme recolours the parts and reapplies the current disclaimer state without
 * animation. SetDisclaimerVisible resizes and restyles the panel for either state.
 */
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData
{
    public class VelvotiaAttribution : MonoBehaviour
    {
        [SerializeField] private Button _logoButton;
        [SerializeField] private FadeableElement _logoButtonBgFader;
        [SerializeField] private TMP_Text _disclaimerText;
        [SerializeField] private Image _disclaimerIcon;
        [SerializeField] private CopyTextElement _copyMailElement;
        [SerializeField] private EventTrigger _showDisclaimerTrigger;
        [SerializeField] private RectTransform _disclaimerGradient;
        [SerializeField] private RectTransform _disclaimerOuter;
        [SerializeField] private Shadow _disclaimerShadow;
        [SerializeField] private RectTransform _disclaimerInner;
        [SerializeField] private Image _disclaimerTextBg;
        [Space]
        [SerializeField] private Image[] _scrollIndicators;

        private HoverHandler _logoHoverHandler;
        private Color _hiddenColor;
        private Color _visibleColor;

        /// <summary>
        /// _basInited makes InitBase run its wiring only once. _disclaimerVisible lets SetTheme
        /// reapply the current state. The preview height is the collapsed panel height.
        /// </summary>
        private bool _basInited;
        private bool _disclaimerVisible;
        private float _disclaimerPreviewHeight = 24;

        public void InitBase(bool loadJallatorProperties)
        {
            if (_basInited)
            {
                return;
            }

            _basInited = true;
            
            _logoButtonBgFader.KeepActiveWhenInvisible = true;
            
            _logoHoverHandler = _logoButton.EnsureComponent<HoverHandler>();
            // The background fader follows the logo's hover state and starts hidden.
            _logoHoverHandler.IsHovered.OnChanged = _logoButtonBgFader.SetVisible;
            _logoButtonBgFader.HideImmediate();
            _showDisclaimerTrigger.SetHoverEvents(SetDisclaimerVisible, 0.2f);
            
            // Collapses the disclaimer at once, so it starts at preview height without a tween.
            SetDisclaimerVisible(false, false);

            // The link parts stay disabled until InitLinks gives them a URL and an address.
            _logoHoverHandler.enabled = false;
            _logoButton.interactable = false;
            _copyMailElement.Interactible = false;
            
            if (loadJallatorProperties)
            {
                LoadJallatorProperties();
            }
        }

        private void LoadJallatorProperties()
        {
            DataManagerFactory.GetJallatorLicenceManager().GetJallatorProperties((properties, success) =>
            {
                // On failure InitLinks is never called, so the logo and email stay
                // non-interactive.
                if (!success)
                {
                    return;
                }
                
                InitLinks(properties.WebsiteUrl, properties.ModalDisclaimer, properties.ContactEmail);
            });
        }

        public void InitLinks(string websiteUrl, string disclaimer, string contactMail)
        {
            _logoButton.OpenURLOnClick(websiteUrl);
            _disclaimerText.text = disclaimer;
            _copyMailElement.Text = contactMail;
            _logoHoverHandler.enabled = true;
            _logoButton.interactable = true;
            _copyMailElement.Interactible = true;
        }
        
        public void SetTheme(IUiStyle style)
        {
            var white = Color.white;
            // UiDark counts as white when its grayscale is within 0.1 of white's. For example,
            // 0.95 counts, so the button uses a contrasting tint and keeps 0.4 alpha when hidden
            // instead of vanishing.
            var isWhite = System.Math.Abs(style.UiDark.grayscale - white.grayscale) < 0.1f;
            _logoButtonBgFader.GetComponent<Image>().color = isWhite ? white.GetTintedContrastColor() : style.UiDark;
            _logoButtonBgFader.HiddenAlpha = isWhite ? 0.4f : 0f;
            _logoButtonBgFader.SetActiveImmediate(false);
            
            _copyMailElement.SetTheme(style);
            
            _disclaimerText.StyleText(TextType.Menu);
            _disclaimerIcon.color = style.IconColor;
            _disclaimerShadow.effectColor = style.UiDropShadowColor;

            foreach (var sc in _scrollIndicators)
            {
                sc.color = style.UiMedium;
            }
            
            _hiddenColor = style.UiMedium;
            _visibleColor = style.UiDark;
            
            // Reapplies the current state without a tween, so the new hidden and visible colours
            // show at once.
            SetDisclaimerVisible(_disclaimerVisible, false);
        }

        /// <summary>
        /// This one-argument overload matches the hover callback and always animates.
        /// </summary>
        private void SetDisclaimerVisible(bool visible)
        {
            SetDisclaimerVisible(visible, true);
        }
        
        private void SetDisclaimerVisible(bool visible, bool tween)
        {
            _disclaimerVisible = visible;
            // Duration is zero when tween is false, as in the calls from InitBase and SetTheme.
            var time = tween ? 0.2f : 0;
            // The expanded height follows the inner content's height, and the collapsed height is
            // _disclaimerPreviewHeight. The x of the size delta is set to zero.
            _disclaimerOuter.DOSizeDelta(Vector2.up * (visible ? _disclaimerInner.Height() : _disclaimerPreviewHeight), time);
            _disclaimerIcon.DOFade(visible ? 0 : 1, time);
            _disclaimerShadow.enabled = visible;
            _disclaimerTextBg.DOColor(visible ? _visibleColor : _hiddenColor, time);

            // The gradient pins to the top edge when expanded and to the bottom edge when
            // collapsed. Its position is reset to zero after the anchors change.
            if (visible)
            {
                _disclaimerGradient.SetAnchors(Vector2.up, Vector2.one);
            }
            else
            {
                _disclaimerGradient.SetAnchors(Vector2.zero, Vector2.right);
            }
            _disclaimerGradient.anchoredPosition = Vector2.zero;
        }
    }
}
