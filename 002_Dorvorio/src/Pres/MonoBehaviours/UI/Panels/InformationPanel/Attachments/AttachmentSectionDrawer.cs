/*
 * Draws a collapsible attachment section made of a header button that opens and closes the
 * content, a counter, an add-file button and loading indicators. InitBase wires the header toggle
 * and opens the drawer with both indicators off. AttachmentProductionLayout writes its row count
 * through FileCount.
 */
using Michsky.UI.ModernUIPack;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class AttachmentSectionDrawer : MonoBehaviour
    {
        [SerializeField] private Button _headerButton;
        [SerializeField] private Image _icon;
        [SerializeField] private TMPro.TMP_Text _headerText;
        [SerializeField] private TMPro.TMP_Text _descriptionText;
        [SerializeField] private TMPro.TMP_Text _counterText;
        [SerializeField] private Image _arrowIcon;

        [Space]
        [SerializeField] private Button _addFileButton;
        [SerializeField] private Image _addIcon;
        [SerializeField] private Image _loadingIcon;

        [Space]
        [SerializeField] private RectTransform _content;
        [SerializeField] private Image _background;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        public RectTransform Content => _content;

        /// <summary>
        /// Write-only; the value appears only as the counter text.
        /// </summary>
        public int FileCount
        {
            set => _counterText.text = $"{value}";
        }

        public Button AddFileButton => _addFileButton;

        /// <summary>
        /// Each call adds another click listener to the header, so it belongs once per instance.
        /// </summary>
        public void InitBase()
        {
            _headerButton.onClick.AddListener(ToggleDrawerOpen);
            SetDrawerOpen(true);

            SetIsUploading(false);
            SetIsLoading(false);
        }

        public void SetTheme(IUiStyle style)
        {
            new[] {_headerText, _descriptionText, _counterText}.StyleText(TextType.Regular);
            _descriptionText.SetAlpha(0.8f);
            _descriptionText.fontStyle = TMPro.FontStyles.Italic;
            new[] {_icon, _arrowIcon}.StyleIcons(style);
            _addFileButton.StyleButton(style, SelectableStyle.Standard, true);

            _background.color = style.UiLight;
            // GetComponentsInChildren without arguments returns only components on active objects,
            // so file items on inactive objects are not styled here.
            foreach (var file in _content.GetComponentsInChildren<InfoPanelFileItem>())
            {
                file.SetTheme(style);
            }
        }

        public void ToggleDrawerOpen()
        {
            // The content's activeSelf serves as the open state.
            SetDrawerOpen(!_content.gameObject.activeSelf);
        }

        public void SetDrawerOpen(bool open)
        {
            _content.gameObject.SetActive(open);
            // Rebuilds at once so the content's new size is laid out immediately.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
            _arrowIcon.rectTransform.RotateArrowIcon(open);
        }

        /// <summary>
        /// The loading bar takes the counter's place while loading.
        /// </summary>
        public void SetIsLoading(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
            _counterText.gameObject.SetActive(!isLoading);
        }

        /// <summary>
        /// During an upload, the add icon is swapped for the loading icon and the button cannot be
        /// clicked.
        /// </summary>
        public void SetIsUploading(bool isUploading)
        {
            _addIcon.gameObject.SetActive(!isUploading);
            _loadingIcon.gameObject.SetActive(isUploading);
            _addFileButton.interactable = !isUploading;
        }
    }
}
