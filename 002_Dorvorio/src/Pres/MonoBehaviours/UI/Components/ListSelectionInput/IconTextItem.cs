/*
 * One selectable row of a list: an icon, a label, a background, a click button, an active marker
 * and a fading marker for interactability. Init fills the row from a sprite and a label and resets
 * it to unselected, shown and themed. Clicks reach whatever OnClicked holds at click time.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using JetBrains.Annotations;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public class IconTextItem : MonoBehaviour, IListItemSelectable
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Image _bg;
        [SerializeField, Space] private Button _button;
        [SerializeField] private Image _activeIndicator;
        [SerializeField] private FadeableElement _interactableIndicator;
        
        public Action OnClicked { get; set; }

        [UsedImplicitly]
        private void Start()
        {
            // The lambda reads OnClicked on each click, so the callback can be set or replaced
            // after Start.
            _button.onClick.AddListener(() => OnClicked?.Invoke());
            
            if (_interactableIndicator != null)
            {
                _interactableIndicator.HiddenAlpha = 0.5f;
                // The marker sits at half alpha when hidden, and its raycasts stay on whatever the
                // fade state.
                _interactableIndicator.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            }
        }

        public IconTextItem Init(IconLabelPair content)
        {
            return Init(content.Icon, content.Label);
        }

        public IconTextItem Init(Sprite icon, string label)
        {
            // The GameObject is renamed to the label.
            name = label;
            _icon.sprite = icon;
            _label.text = label;
            
            bool hasIcon = icon != null; 
            _icon.gameObject.SetActive(hasIcon);
            // The left margin is 16 units beside an icon and 4 without one; the right margin is 4.
            _label.margin = new Vector4(hasIcon ? 16 : 4, 0, 4, 0);

            SetSelectedVisuals(false);
            if (_interactableIndicator != null) _interactableIndicator.ShowImmediate();
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public string GetLabelText()
        {
            return _label.text;
        }

        public void SetTheme(IUiStyle style)
        {
            _icon.color = style.IconColor;
            _label.StyleText(TextType.SmallLabel);
            // The background and the active marker use their theme colors at half alpha.
            _bg.color = style.Button.Alpha(0.5f);
            _activeIndicator.color = style.UiActivePrimary.Alpha(0.5f);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            _activeIndicator.gameObject.SetActive(isSelected);
        }
        
        public void SetInteractableVisuals(bool isInteractable)
        {
            // Needs _interactableIndicator to be assigned.
            _interactableIndicator.SetVisible(isInteractable);
        }
        
        public bool Interactible
        {
            set
            {
                // Disabling the Button stops clicks. False also hides the active marker, but true
                // does not show it again.
                _button.enabled = value;
                
                if(value == false)
                    _activeIndicator.gameObject.SetActive(false);
            }
        }
    }
}
