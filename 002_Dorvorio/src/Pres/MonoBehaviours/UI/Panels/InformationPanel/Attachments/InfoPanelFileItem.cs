/*
 * Shows one file attachment as a row in an information panel, with its icon, name, tag, source and
 * an options menu. Init fills the row from an InfoPanelFile and its MapObject, calls InitBase to
 * wire hover and click listeners, then resets hover state and applies the theme. Editing the tag
 * swaps the label for an input field and sends a new mapping with the changed tag to the web
 * client. Opening a file branches on a link type taken from the URL, and deleting goes through a
 * warning popup and reports success through OnDeleted.
 */
using BestHTTP;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class InfoPanelFileItem : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Button _openFileUrlBtn;
        [SerializeField] private PermissionVisualizer _permissionVisualizer;
        [SerializeField] private Button _menuButton;
        [SerializeField] private ClickHandler _menuTrigger;
        
        [Header("File")]
        [SerializeField] private Image _fileIcon;
        [SerializeField] private TMP_Text _fileNameLabel;
        
        [Header("Tag")]
        [SerializeField] private TMP_Text _tagLabel;
        [SerializeField] private TMP_InputField _tagInputField;
        [SerializeField] private Button _tagEditButton;
        [SerializeField] private FadeableElement _tagEditFader;
        
        [Header("Source")]
        [SerializeField] private TMP_Text _sourceLabel;
        
        [Header("Sprites")]
        [SerializeField] private Sprite _uploadedFileSprite;
        [SerializeField] private Sprite _linkedFileSprite;
        [SerializeField] private Sprite _locallyLinkedFileSprite;
        [SerializeField] private Sprite _shareSprite;
        [SerializeField] private Sprite _deleteSprite;

        private OptionsPopup _menuPopup;
        /// <summary>
        /// The attachment shown by this row; Init replaces it, and every action reads it.
        /// </summary>
        private InfoPanelFile _doc;
        private MapObject _mapObjectRef;
        /// <summary>
        /// Set once per Init by GetLinkType; it selects both the icon and how OpenFile behaves.
        /// </summary>
        private LinkType _linkType;
        
        /// <summary>
        /// Makes InitBase a no-op after its first run, so calling Init again does not add listeners
        /// twice.
        /// </summary>
        private bool _baseInitialized;
        /// <summary>
        /// Hover states that RefreshTagHovered reads as plain bools; Init resets all four to false
        /// each time.
        /// </summary>
        private readonly BoolWatchable _tagAreaHovered = new();
        private readonly BoolWatchable _tagEditButtonHovered = new();
        private readonly BoolWatchable _sourceAreaHovered = new();
        private readonly BoolWatchable _sourceEditButtonHovered = new();
        
        /// <summary>
        /// Raised only after the server confirms deletion; the owner of the row decides what
        /// happens next.
        /// </summary>
        public Action OnDeleted { get; set; }
        private PopupsContainer Popups => UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
        public InfoPanelFile Doc => _doc;
        public string FileName => _doc.FileName;

        /// <summary>
        /// Listeners added here may fire as soon as Init resets the hover watchables, and
        /// RefreshTagHovered dereferences _doc, so Init assigns _doc before calling this.
        /// </summary>
        private void InitBase()
        {
            if (_baseInitialized)
                return;
            _baseInitialized = true;
            
            // EnsureComponent supplies a HoverHandler on each element, and its events write into
            // the matching watchable.
            _tagLabel.EnsureComponent<HoverHandler>().SetEvents(_tagAreaHovered.Set);
            _tagEditButton.EnsureComponent<HoverHandler>().SetEvents(_tagEditButtonHovered.Set);

            _tagAreaHovered.OnValueChanged += RefreshTagHovered;
            _tagEditButtonHovered.OnValueChanged += RefreshTagHovered;
            
            _tagEditButton.onClick.AddListener(EditTag);

            _tagInputField.onEndEdit.AddListener(SetNewTag);
            // The input field stays hidden until EditTag shows it in place of the label.
            _tagInputField.gameObject.SetActive(false);

            _openFileUrlBtn.onClick.AddListener(OpenFile);
        }

        public InfoPanelFileItem Init(InfoPanelFile doc, MapObject mapObjRef, OptionsPopup optionsPopup)
        {
            _canvasGroup.interactable = true;
            
            _doc = doc;
            _mapObjectRef = mapObjRef;
            // Must come before GetFileSprite, which switches on _linkType.
            _linkType = GetLinkType(doc);
            _fileIcon.sprite = GetFileSprite();
            _fileNameLabel.text = doc.FileName;
            _tagLabel.text = doc.Tag;
            _sourceLabel.text = doc.Source;

            InitBase();

            // Clears hover state left from earlier use; any value that changes reruns
            // RefreshTagHovered.
            _tagAreaHovered.Value = false;
            _tagEditButtonHovered.Value = false;
            _sourceAreaHovered.Value = false;
            _sourceEditButtonHovered.Value = false;

            // Hidden at once rather than faded, so the edit control is not visible when the row
            // first appears.
            _tagEditFader.HideImmediate();

            _openFileUrlBtn.interactable = true;
            
            _menuPopup = optionsPopup;
            _permissionVisualizer.Init(doc);
            // The trigger is removed again in OnDestroy.
            _menuPopup.AddTrigger(_menuTrigger, ShowMenuPopup);

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _openFileUrlBtn.SetSelectableColors(SelectableStyle.Icon);
            _fileIcon.color = style.IconColor;

            _fileNameLabel.StyleText(TextType.Regular);
            _sourceLabel.StyleText(TextType.Regular);
            _tagLabel.StyleText(TextType.Regular);
            
            _menuButton.SetSelectableColors(SelectableStyle.Icon);
            
            _tagEditButton.SetSelectableColors(SelectableStyle.Icon);
            _tagEditButton.GetComponent<Image>().color = style.UiMedium;
            
            _tagInputField.StyleInputField(style);
        }

        private void RefreshTagHovered()
        {
            // True only when permissions are loaded, the user is an admin, and either the label or
            // the edit button is hovered. For example, an admin hovering only the edit button
            // still gets true, while a non-admin never does.
            bool taggingAvailable = _doc.PermissionLoader.HasPermissionsLoaded
                                    && _doc.PermissionLoader.Permissions.IsAdmin
                                    && (_tagAreaHovered || _tagEditButtonHovered);
            
            _tagLabel.raycastTarget = !taggingAvailable;
            _tagEditFader.SetVisible(taggingAvailable);
            // The margin Vector4 is left, top, right, bottom, so a right margin of 15 keeps the
            // text clear of the edit control while it is shown.
            _tagLabel.margin = new Vector4(0, 0, taggingAvailable ? 15 : 0, 0);
        }

        private void DeleteFile()
        {
            // The row stays locked while the request runs. It is unlocked only on failure; on
            // success it stays locked and OnDeleted takes over.
            _canvasGroup.interactable = false;
            
            void OnMendResponse(HTTPRequest req, HTTPResponse res)
            {
                if (res.IsNonNullAndSuccess())
                {
                    OnDeleted?.Invoke();
                }
                else
                {
                    _canvasGroup.interactable = true;
                    Debug.LogError($"Failed deleting file. {res.FormatMessage()}");
                }
            }

            // Deletion is addressed by the file's ContentId alone.
            SessionManager.Instance.WebClient.DeleteFileAndFileRef(_doc.ContentId, OnMendResponse);
        }

        private void EditTag()
        {
            if (_doc.PermissionLoader.Permissions.IsAdmin)
            {
                _tagLabel.gameObject.SetActive(false);
                _tagEditButton.gameObject.SetActive(false);
                _tagInputField.gameObject.SetActive(true);
                _tagInputField.interactable = true;

                // Prefills the field with the current tag so the user edits it rather than
                // retyping it.
                _tagInputField.text = _doc.Tag;

                // Unity bug, have to do this since setting selected game object directly as ComponentObject doesn't seem to work
                EventSystem.current.SetSelectedGameObject(_tagInputField.gameObject);
            }
        }

        private void SetNewTag(string newTag)
        {
            // An unchanged tag sends no request and only restores the label. A changed tag locks
            // the input until the response; on failure it stays locked until EditTag unlocks it
            // again.
            if (newTag != _doc.Tag)
            {
                _tagInputField.interactable = false;
                var man = SessionManager.Instance;
                // Recreates the file-to-content mapping with every current field of the document
                // and map object, with only the tag replaced.
                man.WebClient.CreateAndUploadFileToContentMapping(
                    _doc.ContentId,
                    _mapObjectRef.ContentType,
                    _mapObjectRef.ContentId,
                    _mapObjectRef.DataType.ToString(),
                    _mapObjectRef.NameRef,
                    _doc.FileName,
                    _doc.Url,
                    newTag,
                    _doc.Source, (req, res) =>
                    {
                        if (res.IsNonNullAndSuccess())
                        {
                            _tagLabel.text = newTag;
                            _tagInputField.text = newTag;
                            // Reloads the map object's attachments so other views pick up the new
                            // tag.
                            _mapObjectRef.TryLoadAllAttachments();
                        }
                    });
            }

            // The label comes back at once, whatever happens to the request, and it shows the old
            // tag until success updates it.
            _tagLabel.gameObject.SetActive(true);
            _tagEditButton.gameObject.SetActive(true);
            _tagInputField.gameObject.SetActive(false);
        }

        private void OpenFile()
        {
            _openFileUrlBtn.interactable = false;
            
            switch (_linkType)
            {
                case LinkType.Uploaded:
                    // An uploaded file's stored URL is not opened directly; the well log manager
                    // supplies a corrected URL through a callback, which is then opened.
                    DataManagerFactory.GetWellLogManager().GetCorrectedFileUrlSasTokenFix(_doc.Url,_doc.ContentId, _doc.FileName, url =>
                    {
                        PlatformSpecificCodeSwitcher.OpenUrl(url);
                        string directoryPath = PlatformSpecificCodeSwitcher.GetDownloadsPath();
                        // The notification's open-folder action asks the OS shell to open the
                        // downloads directory.
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(" " +_doc.FileName + " saved successfully",
                            MainCanvasUtility.ActionType.OpenFolder, () => {
                                Process.Start(new ProcessStartInfo()
                                {
                                    FileName = directoryPath,
                                    UseShellExecute = true,
                                    Verb = "open"
                                });
                            });
                        // Re-enables the button once the callback runs, in addition to the
                        // unconditional re-enable after the switch.
                        _openFileUrlBtn.interactable = true;
                    });
                    break;
                case LinkType.Link:
                case LinkType.LocalLink:
                    PlatformSpecificCodeSwitcher.OpenUrl(_doc.Url);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs right after the switch for every link type, so the button is re-enabled here
            // even before the Uploaded callback has run.
            _openFileUrlBtn.interactable = true;
        }

        private LinkType GetLinkType(InfoPanelFile doc)
        {
            if (doc.Url.Contains("http") || doc.Url.Contains("www"))
            {
                if (doc.Url.Contains(".blob.core.windows."))
                {
                    return LinkType.Uploaded;
                }
                return LinkType.Link;
            }

            return LinkType.LocalLink;
        }

        private Sprite GetFileSprite()
        {
            switch (_linkType)
            {
                case LinkType.Uploaded:
                    return _uploadedFileSprite;
                case LinkType.Link:
                    return _linkedFileSprite;
                case LinkType.LocalLink:
                    return _locallyLinkedFileSprite;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ShowMenuPopup()
        {
            // The rows are rebuilt on every open, so they reflect the permissions current at that
            // moment; the menu is right-aligned and 130 wide.
            _menuPopup.Init(OptionRows(), Alignment.Right, 130f);
        }
        
        private IEnumerable<IMenuRow> OptionRows()
        {
            // If permissions are not loaded yet, share level 0 is used both for the row label and
            // for initialising the share popup.
            yield return new SubMenu(
                SharePopup.GetShareOptionName(_doc.PermissionLoader.Permissions?.ShareLevel ?? 0),
                _shareSprite,
                Popups.GetPopup<SharePopup>,
                popup =>
                    (popup as SharePopup).InitPermissions(_doc.PermissionLoader, _doc.FileName, _doc.ContentId,
                        _doc.PermissionLoader.Permissions?.ShareLevel ?? 0)
            );
            
            // Only admins get a Delete action; anyone else sees a note row in its place.
            if (_doc.PermissionLoader.Permissions?.IsAdmin ?? false)
            {
                yield return new LabeledAction("Delete", _deleteSprite, () =>
                {
                    // Delete first shows a warning anchored to the menu button, and DeleteFile
                    // runs only from that warning's confirm callback.
                    UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(_menuButton.RectTr(), DeleteFile);
                });
            }
            else
                yield return new MenuRowText("Only admin can delete", MenuRowTextType.Note);
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Unity's object check skips removal if the popup has already been destroyed.
            if (_menuPopup)
                _menuPopup.RemoveTrigger(_menuTrigger);
        }

        /// <summary>
        /// The three ways an attachment's URL can point to its file, as set by GetLinkType.
        /// </summary>
        internal enum LinkType
        {
            Uploaded,
            Link,
            LocalLink
        }
    }
}
