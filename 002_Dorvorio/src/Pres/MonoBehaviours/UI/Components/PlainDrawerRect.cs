/*
 * A collapsible section header whose toggle button shows or hides a layout child, rotates an arrow
 * and updates the IsExpanded watchable. It can also show an icon, a label, an error icon with a
 * tooltip, and a loading bar. Init first runs the one-time BaseInit, which adds the listener,
 * creates the error tooltip, sets the initial open state and applies the theme. Init then fills
 * the icon and label. Every change to the icon, label or error state recomputes the label's left
 * offset from how many icons are visible. Each serialized part except the arrow is null-checked,
 * so those parts may be left unassigned.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    [RequireComponent(typeof(RectTransform))]
    public class PlainDrawerRect : MonoBehaviour
    {
        [Header("UI Components")]
        [SerializeField] private Image _icon;
        [SerializeField] private Image _errorIcon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Button _toggleOpenButton;
        [SerializeField] private RectTransform _arrowIcon;
        [SerializeField] private Image _border;
        [SerializeField] private RectTransform _layout;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        public TMP_Text Label => _label;
        public RectTransform Layout => _layout;

        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        /// <summary>
        /// Created once in BaseInit when an error icon exists; SetError only rewrites its text.
        /// </summary>
        private TooltipState _errorTooltip;

        /// <summary>
        /// Mirrors _isOpen for observers; written by BaseInit and SetOpen.
        /// </summary>
        public readonly BoolWatchable IsExpanded = new BoolWatchable();

        /// <summary>
        /// Guards BaseInit; after the first Init, later calls no longer change the open state, so
        /// their isOpen argument has no effect.
        /// </summary>
        private bool _isInitialized;
        private bool _isOpen;
        
        private void Awake()
        {
            _rectTr = GetComponent<RectTransform>();
        }

        public void Init(string label, bool isOpen = true)
        {
            Init(null, label, isOpen);
        }
        
        /// <summary>
        /// The error icon is hidden on every Init, so re-initializing clears a previous error from
        /// view; the tooltip text stays as it was.
        /// </summary>
        public void Init(Sprite spriteIcon, string newText, bool isOpen = true)
        {
            BaseInit(isOpen);

            if (_icon != null)
            {
                _icon.sprite = spriteIcon;
                _icon.gameObject.SetActive(spriteIcon != null);
            }
            if (_label != null)
            {
                _label.text = newText;
                _label.gameObject.SetActive(!string.IsNullOrEmpty(newText));
            }

            if (_errorIcon != null)
            {
                _errorIcon.gameObject.SetActive(false);
            }
            
            RefreshLabelPaddingLeft();
        }

        public void Close()
        {
            SetOpen(false);
        }

        public void ToggleOpen()
        {
            SetOpen(!_isOpen);
        }
        
        public void SetOpen(bool open)
        {
            _isOpen = open;
            IsExpanded.Value = open;
            
            if (_layout != null)
            {
                _layout.gameObject.SetActive(open);
            }
            _arrowIcon.RotateArrowIcon(open);
            
            // On the next frame the parent and grandparent layouts are rebuilt so their containers
            // resize to the drawer's new height; levels higher up are not rebuilt here.
            InputHandler.Instance.CallNextFrame(() =>
            {
                if (transform.parent != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);

                    if (transform.parent.parent != null)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent as RectTransform);
                    }
                }
            });
        }

        public void SetLabel(string newLabel)
        {
            if (_label == null)
            {
                return;
            }
            
            _label.text = newLabel;
            _label.gameObject.SetActive(!string.IsNullOrEmpty(newLabel));
            
            RefreshLabelPaddingLeft();
        }
        
        /// <summary>
        /// Called before Init, the tooltip does not exist yet and errorText is dropped, though the
        /// icon still toggles.
        /// </summary>
        public void SetError(bool hasError, string errorText)
        {
            if (_errorIcon == null)
            {
                return;
            }

            if (_errorTooltip != null)
            {
                _errorTooltip.Text = errorText;
            }
            
            _errorIcon.gameObject.SetActive(hasError);
            
            RefreshLabelPaddingLeft();
        }

        /// <summary>
        /// Ending loading always makes the toggle interactable again, overriding an earlier
        /// SetToggleButtonInteraction(false).
        /// </summary>
        public void SetIsLoading(bool isLoading)
        {
            if (_loadingBar != null)
            {
                _loadingBar.gameObject.SetActive(isLoading);
            }

            if (_toggleOpenButton != null)
            {
                _toggleOpenButton.interactable = !isLoading;
            }
        }

        public void SetToggleButtonInteraction(bool isInteractable)
        {
            if (_toggleOpenButton != null)
            {
                _toggleOpenButton.interactable = isInteractable;
            }
        }
        

        /// <summary>
        /// A null style leaves every color untouched; the border uses the icon color at half alpha.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (style == null)
            {
                return;
            }
            
            if (_icon != null)
            {
                _icon.color = style.IconColor;
            }

            if (_errorIcon != null)
            {
                _errorIcon.color = style.UiYellow;
            }

            if (_label != null)
            {
                _label.StyleText(TextType.Menu);
            }

            if (_toggleOpenButton != null)
            {
                _toggleOpenButton.SetSelectableColors(SelectableStyle.Icon);
            }
            
            if (_border != null)
            {
                 _border.color = style.IconColor.Alpha(0.5f);
            }

            if (_loadingBar != null)
            {
                _loadingBar.StyleProgressBarMainColor(style);
            }
        }
        

        private void BaseInit(bool isOpen)
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            
            if (_toggleOpenButton != null)
            {
                _toggleOpenButton.onClick.AddListener(ToggleOpen);
            }

            if (_errorIcon != null)
            {
                _errorTooltip = TooltipState.PointToRectTransform("Error", _errorIcon.rectTransform, Alignment.Top);
                
                _errorIcon.rectTransform.SetTooltip(_errorTooltip);
            }
                
            _isOpen = isOpen;

            if (_layout != null)
            {
                _layout.gameObject.SetActive(isOpen);
            }
            
            _arrowIcon.RotateArrowIcon(isOpen);
            IsExpanded.Value = isOpen;

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Each visible icon takes 16 units, plus a 2-unit margin and 2 units between icons: one
        /// icon gives 18 and two give 16*2+2+2 = 36. activeSelf is used, so an icon counts even
        /// while a parent is inactive.
        /// </summary>
        private void RefreshLabelPaddingLeft()
        {
            if (_label == null)
            {
                return;
            }
            
            int iconCount = 0;
            if (_icon != null && _icon.gameObject.activeSelf)
            {
                iconCount++;
            }
            if (_errorIcon != null && _errorIcon.gameObject.activeSelf)
            {
                iconCount++;
            }

            float paddingLeft = 0;

            if (iconCount > 0)
            {
                paddingLeft = (iconCount * 16) + 2;
                
                if (iconCount > 1)
                {
                    paddingLeft += (iconCount - 1) * 2;
                }
            }
            
            _label.rectTransform.SetOffsetMinX(paddingLeft);
        }
    }
}
