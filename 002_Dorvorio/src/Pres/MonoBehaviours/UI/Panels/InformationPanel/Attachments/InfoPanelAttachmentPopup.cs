/*
 * Lets the user attach something to a map object in one of three file sections, either by
 * uploading a browsed file, by linking a URL, or by linking a local path. Init wires the buttons
 * once, and InitMapObject must run before each use to set the section, the existing names and the
 * map object. The popup shows one of four pages through SetPageActive. The upload flags of the
 * subscribed map object switch it to Loading and back to Home. RefreshValidation runs on every
 * input change and page switch, and it enables the apply buttons only for non-empty text with an
 * allowed extension.
 */
using System;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class InfoPanelAttachmentPopup : PopupPanel
    {
        [Header("Home")]
        [SerializeField] private RectTransform _homeContent;
        [SerializeField] private Button _uploadButton;
        [SerializeField] private Button _linkUrlButton;
        [SerializeField] private Button _linkFileButton;
        [SerializeField] private Button _returnButton;

        [Header("Link url")]
        [SerializeField] private RectTransform _linkUrlContent;
        [SerializeField] private TMP_InputField _linkUrlInputField;
        [SerializeField] private TMP_Text _urlErrorText;
        [SerializeField] private Button _applyUrlButton;

        [Header("Link file")]
        [SerializeField] private RectTransform _linkFileContent;
        [SerializeField] private TMP_InputField _linkFileInputField;
        [SerializeField] private Button _browseFileButton;
        [SerializeField] private TMP_Text _linkErrorText;
        [SerializeField] private Button _applyLinkButton;

        [Header("Loading")]
        [SerializeField] private RectTransform _loadingContent;
        [SerializeField] private TMP_Text _loadingHintText;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _text;
        [SerializeField] private Image[] _icons;

        /// <summary>
        /// Decides which extensions are allowed, through GetSupportedFileTypes. It is set only by
        /// InitMapObject.
        /// </summary>
        private FileSection _fileSection;
        private MapObject _mapObject;
        /// <summary>
        /// RefreshValidation reads this to decide which input field to check.
        /// </summary>
        private Page _currentPage;
        /// <summary>
        /// Forwarded to the upload call, and dropped when the popup hides.
        /// </summary>
        private string[] _existingFileNames;

        /// <summary>
        /// Registers every listener here, so this must run only once per instance. The final Clear
        /// leaves the popup on Home with empty fields.
        /// </summary>
        public override void Init()
        {
            SmartPositionOnUpdate = true;
            PreferredAlignment = Dorvorio.Core.Utils.Alignment.Right;

            _returnButton.onClick.AddListener(Clear);
            _uploadButton.onClick.AddListener(BrowseAndUploadFile);
            _linkUrlButton.onClick.AddListener(() => SetPageActive(Page.LinkUrl));
            _linkFileButton.onClick.AddListener(() => SetPageActive(Page.LinkFile));

            _linkUrlInputField.onValueChanged.AddListener(_ => RefreshValidation());
            _linkFileInputField.onValueChanged.AddListener(_ => RefreshValidation());
            _applyUrlButton.onClick.AddListener(SaveUrlReference);
            _applyLinkButton.onClick.AddListener(SaveLocalFileReference);
            _browseFileButton.onClick.AddListener(BrowseLocalFile);

            OnHide += () =>
            {
                Clear();
                _existingFileNames = null;
            };

            Clear();
        }

        /// <summary>
        /// Clear runs first so that text and pages from an earlier use do not carry over. For
        /// example, if the section allowed png and jpg, both error texts would read "Expecting:
        /// png, jpg". Documents allow all extensions, so their hint stays empty.
        /// </summary>
        public void InitMapObject(MapObject mapObject, FileSection fileSection, string[] existingFileNames)
        {
            Clear();
            _fileSection = fileSection;
            _existingFileNames = existingFileNames;
            SubscribeMapObject(mapObject);

            var supportedFileTypes = GetSupportedFileTypes();
            var hintText = string.Empty;
            if (supportedFileTypes.HasContent())
            {
                var extensions = string.Join(", ", supportedFileTypes);
                hintText = "Expecting: " + extensions;
            }

            _urlErrorText.text = hintText;
            _linkErrorText.text = hintText;
        }

        /// <summary>
        /// Detaches from the previous map object before attaching to the new one, so a reused popup
        /// ignores uploads of objects it no longer shows. Passing null only detaches. Any of the
        /// three upload flags turning true shows Loading, and any turning false, or any finished
        /// upload, returns to Home.
        /// </summary>
        private void SubscribeMapObject(MapObject mapObject)
        {
            if (_mapObject != null)
            {
                _mapObject.IsUploadingDocument.OnTrue -= SetLoadingPage;
                _mapObject.IsUploadingData.OnTrue -= SetLoadingPage;
                _mapObject.IsUploadingImage.OnTrue -= SetLoadingPage;
                _mapObject.IsUploadingDocument.OnFalse -= SetHomePage;
                _mapObject.IsUploadingData.OnFalse -= SetHomePage;
                _mapObject.IsUploadingImage.OnFalse -= SetHomePage;
                _mapObject.OnFinishedUploadingAny -= SetHomePage;
            }

            if (mapObject != null)
            {
                mapObject.IsUploadingDocument.OnTrue += SetLoadingPage;
                mapObject.IsUploadingData.OnTrue += SetLoadingPage;
                mapObject.IsUploadingImage.OnTrue += SetLoadingPage;
                mapObject.IsUploadingDocument.OnFalse += SetHomePage;
                mapObject.IsUploadingData.OnFalse += SetHomePage;
                mapObject.IsUploadingImage.OnFalse += SetHomePage;
                mapObject.OnFinishedUploadingAny += SetHomePage;
            }

            _mapObject = mapObject;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            PreferredAlignment = Dorvorio.Core.Utils.Alignment.Right;

            _returnButton.SetSelectableColors(SelectableStyle.Standard);
            _uploadButton.StyleButton(style);
            _linkUrlButton.StyleButton(style);
            _linkFileButton.StyleButton(style);

            _linkUrlInputField.StyleInputField(style);
            _linkFileInputField.StyleInputField(style);
            _browseFileButton.StyleButton(style, SelectableStyle.Dark);
            _applyUrlButton.StyleButton(style);
            _applyLinkButton.StyleButton(style);

            _urlErrorText.StyleText(TextType.Regular);
            _linkErrorText.StyleText(TextType.Regular);

            _loadingBar.StyleProgressBarMainColor(style);
            _text.StyleText();
            _icons.StyleIcons(style);
        }

        /// <summary>
        /// Public so they can serve directly as handlers for the map object's upload events.
        /// </summary>
        public void SetHomePage() => SetPageActive(Page.Home);
        public void SetLoadingPage() => SetPageActive(Page.Loading);

        /// <summary>
        /// The return button's parent row is shown only on the two link pages. Validation is
        /// refreshed because which field it checks depends on the page just set.
        /// </summary>
        public void SetPageActive(Page page)
        {
            _currentPage = page;
            _returnButton.transform.parent.gameObject.SetActive(page != Page.Home && page != Page.Loading);
            _homeContent.gameObject.SetActive(page == Page.Home);
            _linkUrlContent.gameObject.SetActive(page == Page.LinkUrl);
            _linkFileContent.gameObject.SetActive(page == Page.LinkFile);
            _loadingContent.gameObject.SetActive(page == Page.Loading);

            RefreshValidation();
        }

        /// <summary>
        /// Hands the whole pick-and-upload flow to ContentManager. For documents the type list is
        /// null.
        /// </summary>
        private void BrowseAndUploadFile()
        {
            ContentManager.Instance.UploadFile(_mapObject, _fileSection, GetSupportedFileTypes(), _existingFileNames);
        }

        private void SaveUrlReference()
        {
            var url = _linkUrlInputField.text;
            // The last URI segment is taken as the name; a one-character segment such as "/" (a
            // bare host) falls back to the whole URL. Text that is not an absolute URI also
            // falls back to the whole URL.
            var fileName = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Segments.LastOrDefault() : url;
            if (fileName.IsNullOrWhitespace() || fileName.Length == 1)
            {
                fileName = url;
            }

            ContentManager.Instance.CreateAndUploadDocumentReferenceFromUrlOrPath(url, fileName, _mapObject, _fileSection);
        }

        private void SaveLocalFileReference()
        {
            var url = _linkFileInputField.text;
            // Only file URIs yield a bare file name; anything else, also text that is not an
            // absolute URI, keeps the full text as the name.
            var fileName = Uri.TryCreate(url, UriKind.Absolute, out var localUri) && localUri.IsFile
                ? Path.GetFileName(localUri.LocalPath)
                : url;
            if (fileName.IsNullOrWhitespace() || fileName.Length == 1)
            {
                fileName = url;
            }

            ContentManager.Instance.CreateAndUploadDocumentReferenceFromUrlOrPath(url, fileName, _mapObject, _fileSection);
        }

        /// <summary>
        /// The picker callback revalidates even when cancelled. In that case the field keeps its
        /// earlier text.
        /// </summary>
        private void BrowseLocalFile()
        {
            UploadManager.Instance.FindFileToUploadGeneric((cancelled, path) =>
            {
                if (!cancelled)
                {
                    _linkFileInputField.text = path;
                }

                RefreshValidation();
            }, GetSupportedFileTypes());
        }

        /// <summary>
        /// The null for documents means no filter. It is passed on as is to the upload and browse
        /// calls. Any section other than the three listed throws.
        /// </summary>
        private string[] GetSupportedFileTypes()
        {
            switch (_fileSection)
            {
                case FileSection.Document: return null; // allow all
                case FileSection.DataFile: return FileExtensionUtils.SupportedDataExtensions;
                case FileSection.Image: return FileExtensionUtils.SupportedImageExtensions;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// On Home and Loading both flags stay true, so both apply buttons are enabled and both
        /// errors are hidden. The extension test lower-cases the text and needs a leading dot. With
        /// "png" allowed, "Photo.PNG" passes, but "photo.png?x=1" and "png" alone fail.
        /// </summary>
        private void RefreshValidation()
        {
            var isValid = true;
            var isExtensionOkay = true;
            var supportedFileTypes = GetSupportedFileTypes();
            switch (_currentPage)
            {
                case Page.LinkUrl:
                    isValid = !_linkUrlInputField.text.IsNullOrWhitespace();

                    // null if all extensions are allowed
                    isExtensionOkay = !supportedFileTypes.HasContent()
                                      || supportedFileTypes.HasAny(t => _linkUrlInputField.text.ToLower().EndsWith("." + t));
                    break;
                case Page.LinkFile:
                    isValid = !_linkFileInputField.text.IsNullOrWhitespace();

                    // null if all extensions are allowed
                    isExtensionOkay = !supportedFileTypes.HasContent()
                                      || supportedFileTypes.HasAny(t => _linkFileInputField.text.ToLower().EndsWith("." + t));
                    break;
            }

            // Both pages' controls are set from the single result computed above, since only the
            // visible page matters. An error shows only when there is text with a wrong extension,
            // so an empty field shows no hint.
            _applyLinkButton.interactable = isValid && isExtensionOkay;
            _linkErrorText.gameObject.SetActive(isValid && !isExtensionOkay);
            _applyUrlButton.interactable = isValid && isExtensionOkay;
            _urlErrorText.gameObject.SetActive(isValid && !isExtensionOkay);
        }

        /// <summary>
        /// Emptying each field fires onValueChanged and so revalidates. Deselecting the home
        /// buttons keeps a previously clicked one from staying highlighted.
        /// </summary>
        public void Clear()
        {
            SetHomePage();
            _linkUrlInputField.text = string.Empty;
            _linkFileInputField.text = string.Empty;

            new Selectable[] { _uploadButton, _linkUrlButton, _linkFileButton }.TryDeselect();
        }

        /// <summary>
        /// Loading is entered only through the map object's upload events, or by a direct call to
        /// SetPageActive.
        /// </summary>
        public enum Page
        {
            Home,
            LinkUrl,
            LinkFile,
            Loading
        }
    }
}
