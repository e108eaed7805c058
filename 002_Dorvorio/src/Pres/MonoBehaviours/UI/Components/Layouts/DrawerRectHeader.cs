/*
 * Runs the header row of a collapsible drawer: a label, an optional icon, an optional on/off
 * toggle and an arrow that turns as the drawer opens or closes. Init sets the text and icon and
 * applies the theme. The toggle only reacts after InitToggle, because SetTheme keeps the Toggle
 * component disabled until _hasToggleAction is set. Toggle changes go through OnActiveChanged,
 * which dims the icon and label and then passes the value to the caller's callback until Clear
 * drops it.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts
{
    public class DrawerRectHeader : MonoBehaviour
    {
        public Image Icon;
        public Toggle IsActiveToggle;
        public Image IsActiveToggleBg;
        public TextMeshProUGUI Label;
        
        [Space]
        public Button ToggleButton;
        public RectTransform ToggleIcon;

        public RectTransform RectTr;

        /// <summary>
        /// Set by OverrideIconColor so that later SetTheme calls keep the custom icon color instead
        /// of the theme's IconColor.
        /// </summary>
        private bool _iconColorOverridden = false;

        private Sprite _toggleOnSprite;
        private Sprite _toggleOffSprite;

        [SerializeField] private bool invertToggleIcon;
        
        private bool _hasToggleAction;
        private Action<bool> _onActiveChanged;

        public DrawerRectHeader Init(string text, Sprite icon = null, Action<bool> toggleAction = null, bool defaultToggleValue = false)
        {
            Label.text = text;
            Icon.sprite = icon;
            SetIcon(icon);
            
            IsActiveToggleBg.enabled = false;

            if (toggleAction != null)
            {
                InitToggle(toggleAction, defaultToggleValue);
            }

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }
        
        public void SetTheme(IUiStyle style)
        {
            if(!_iconColorOverridden)
                Icon.color = style.IconColor;
            
            if (_hasToggleAction)
                IsActiveToggle.StyleIconToggle(style);
            
            IsActiveToggle.enabled = _hasToggleAction;
            Label.StyleText(TextType.Menu);

            ToggleButton.SetSelectableColors(SelectableStyle.Icon);
            ToggleButton.EnsureComponent<Image>().color = Color.clear;
        }

        public void UpdateLabel(string text)
        {
            Label.text = text;
        }
        
        public void SetIcon(Sprite icon)
        {
            bool hasIcon = icon != null;
            Icon.gameObject.SetActive(hasIcon);
            Label.rectTransform.Stretch();
            // Vector2.right * n is (n, 0), so the label's left inset becomes 27 units beside an
            // icon and 4 without one, and its bottom inset is 0.
            Label.RectTr().offsetMin = Vector2.right * (hasIcon ? 27 : 4);
            // The icon only catches raycasts once a toggle callback is set; InitToggle also turns
            // this on.
            Icon.raycastTarget = _hasToggleAction;
        }
        
        public void OverrideIconColor(Color color)
        {
            _iconColorOverridden = true;

            // With a toggle, the color goes into the toggle's tint instead of straight onto the
            // icon.
            if (_hasToggleAction)
            {
                IsActiveToggle.SetTintedSelectableColor(color);
            }
            else
            {
                Icon.color = color;
            }
        }
        
        public void InitToggle(Action<bool> onValueChange, bool defaultValue = true)
        {
            _hasToggleAction = true;
            IsActiveToggle.interactable = true;
            IsActiveToggleBg.enabled = true;
            Icon.raycastTarget = true;
            _onActiveChanged = onValueChange;
            // The default is assigned before the listener is added, so this assignment does not
            // pass through OnActiveChanged.
            IsActiveToggle.isOn = defaultValue;
            IsActiveToggle.onValueChanged.AddListener(OnActiveChanged);
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetToggleValue(bool isOn)
        {
            try
            {
                // Returning on an equal value keeps the callback from firing when nothing changes.
                if (IsActiveToggle.isOn.Equals(isOn))
                {
                    return;
                }

                IsActiveToggle.isOn = isOn;
                // After InitToggle the listener runs OnActiveChanged; otherwise it is called directly.
                if (!_hasToggleAction)
                    OnActiveChanged(isOn);
            }
            catch (Exception e)
            {
                PlatformSpecificCodeSwitcher.Log($"DrawerRectHeader.SetToggleValue({isOn}) failed: {e}", false);
                throw;
            }
        }
        
        private void OnActiveChanged(bool isOn)
        { 
            // On, the icon and label are fully opaque; off, they drop to 25% alpha. The label
            // keeps its RGB, while the icon is reset to white.
            float alpha = isOn ? 1 : 0.25f;
            Icon.color = Color.white.Alpha(alpha);
            Label.color = Label.color.Alpha(alpha);
            
            _onActiveChanged?.Invoke(isOn);
        }

        public void SetOpen(bool isOpen)
        {
            float angle;
            
            // invertToggleIcon swaps the end angles: normally open is 180° and closed is 0°;
            // inverted, open is 0° and closed is 180°.
            if(invertToggleIcon)
            {
                angle = isOpen ? 0 : 180;
            }
            else
            {
                angle = isOpen ? 180 : 0;
            }
            
            // DOTween turns the arrow about its local z axis to the target angle over 0.2 seconds.
            ToggleIcon.DOLocalRotate(Vector3.forward * angle, 0.2f);
        }

        /// <summary>
        /// Clear any references to the creating class to avoid faulty unregisterings of delegates to the members of the Drawer
        /// </summary>
        public void Clear()
        {
            _onActiveChanged = null;
        }
    }
}
