/*
 * Drives the header bar of a dockable panel: Init sets the title, hides the icon, shows the
 * options button when asked and adds a bottom border if a border was requested, and SetTheme then
 * colors the controls and that border. Unity's event system calls the drag and click handlers,
 * which update IsDragged and raise OnGrabbed, OnDropped and OnClicked for whichever listener
 * assigned them.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public class UiPanelHeader : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
    {
        public Image BackgroundImage;
        public RectTransform RectTransform;
        public Image Icon;
        public TMP_Text HeaderText;
        public Toggle MinimizeToggle;
        public RectTransform MinimizeToggleIcon;
        public Button OptionsButton;
        public Button ClosePanelButton;
        private Image _border;

        // Events
        public Action OnClicked;
        public Action OnGrabbed;
        public Action OnDropped;

        /// <summary>
        /// True from OnBeginDrag until OnEndDrag.
        /// </summary>
        public bool IsDragged { get; private set; }
        private bool _borderOn;

        public float Height => RectTransform.rect.height;

        public void Init(string header, bool hasOptions)
        {
            HeaderText.text = header;
            Icon.gameObject.SetActive(false);
            OptionsButton.gameObject.SetActive(hasOptions);

            // On the first call _border is still null, so this only keeps the stored flag. The
            // border is created only if SetBorder(true) ran before Init.
            SetBorder(_borderOn);
            if (_borderOn)
            {
                _border = RectTransform.AddBorder(Alignment.Bottom, 1);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            HeaderText.StyleText(TextType.Regular);
            MinimizeToggle.SetSelectableColors(SelectableStyle.Standard);
            ClosePanelButton.image.color = style.UiMainFontColor;
            ClosePanelButton.SetSelectableColors(SelectableStyle.Icon);
            OptionsButton.SetSelectableColors(SelectableStyle.Icon);

            // Unity's bool conversion of the Image; false when Init added no border.
            if (_border)
            {
                _border.color = style.UiDark;
            }
        }

        public void SetIcon(Sprite sprite)
        {
            Icon.sprite = sprite;
            // The Sprite converts to bool as a Unity object, so passing null hides the icon.
            Icon.gameObject.SetActive(sprite);
        }

        public void SetBorder(bool borderOn)
        {
            _borderOn = borderOn;
            // Before Init, no border exists and only the flag is stored, which decides whether
            // Init adds one.
            _border?.gameObject.SetActive(borderOn);
        }

        //IBeginDragHandler
        public void OnBeginDrag(PointerEventData eventData)
        {
            IsDragged = true;
            OnGrabbed?.Invoke();
        }

        //IEndDragHandler
        public void OnEndDrag(PointerEventData eventData)
        {
            IsDragged = false;
            OnDropped?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked?.Invoke();
        }
    }
}
