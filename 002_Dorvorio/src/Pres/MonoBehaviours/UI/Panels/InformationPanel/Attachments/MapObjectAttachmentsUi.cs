/*
 * Drives the attachments area of an information panel for one map object, with sections for
 * documents, data files, production profiles, images and comments. InitBase wires the section
 * drawers, layouts and add buttons once. InitMapObject moves event subscriptions from the previous
 * map object to the new one and starts loading its attachments and comments. The object's events
 * pass lists back into the layouts, InitImages and InitComments, which rebuild pooled item views,
 * and upload flags turning false start a fresh load. Clear detaches from the object and the
 * comment manager, and OnDestroy stops late comment updates and disposes the image loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Comments;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using Resolution = Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public class MapObjectAttachmentsUi : MonoBehaviour
    {
        [SerializeField] private Image _bg;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private TMP_Text _errorText;

        [Header("Files/Documents")]
        [SerializeField] private AttachmentSectionDrawer _filesDrawer;
        [SerializeField] private AttachmentsFilesLayout _documentsLayout;
        [SerializeField] private EventTrigger _fileAttachmentTrigger;

        [Header("Data")]
        [SerializeField] private AttachmentSectionDrawer _dataDrawer;
        [SerializeField] private AttachmentsFilesLayout _dataLayout;
        
        [Header("Production profiles")]
        [SerializeField] private AttachmentSectionDrawer _prodProfileDrawer;
        [SerializeField] private AttachmentProductionLayout _prodProfileLayout;

        [Header("Images")]
        [SerializeField] private AttachmentSectionDrawer _imagesDrawer;
        /// <summary>
        /// Created anew for each image list in InitImages; the previous one is disposed there, and
        /// the last one in OnDestroy.
        /// </summary>
        private ImageCollectionLoader _imagesLoader;

        [Header("Comments")]
        [SerializeField] private AttachmentSectionDrawer _commentsDrawer;
        [SerializeField] private RectTransform _commentInputContainer;
        [SerializeField] private TMP_InputField _commentInputField;

        [Header("Prefabs")]
        public InfoPanelImageItem _imageItemPrefab;
        public InfoPanelCommentItem _commentItemPrefab;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _textElements;
        [SerializeField] private Image[] _icons;
        
        /// <summary>
        /// The pool is created on first use. Items are instantiated under the images drawer's
        /// content, activated when taken and deactivated when returned.
        /// </summary>
        Pool<InfoPanelImageItem> ImageItemPool => _imageItemPool ?? (_imageItemPool =
            new Pool<InfoPanelImageItem>(() => Instantiate(_imageItemPrefab, _imagesDrawer.Content),
                (t) => t.gameObject.SetActive(true), (t) => t.gameObject.SetActive(false)));
        /// <summary>
        /// Same lazy pool for comment items, parented to the comments drawer's content.
        /// </summary>
        Pool<InfoPanelCommentItem> CommentItemPool =>
            _commentItemPool ?? (_commentItemPool =
                new Pool<InfoPanelCommentItem>(() => Instantiate(_commentItemPrefab, _commentsDrawer.Content),
                    (t) => t.gameObject.SetActive(true),
                    (t) => t.gameObject.SetActive(false)));

        /// <summary>
        /// Image views by URL, used to return them to the pool on the next refresh and to list
        /// existing file names for the image popup.
        /// </summary>
        private readonly Dictionary<string, InfoPanelImageItem> _imageItems =
            new Dictionary<string, InfoPanelImageItem>();

        /// <summary>
        /// Comment views by comment id, so each comment is drawn at most once per refresh.
        /// </summary>
        private readonly Dictionary<Guid, InfoPanelCommentItem> _commentItems =
            new Dictionary<Guid, InfoPanelCommentItem>();

        private InfoPanelAttachmentPopup _attachmentPopup;
        
        private MapObject _mapObject;
        
        private Pool<InfoPanelImageItem> _imageItemPool;
        private Pool<InfoPanelCommentItem> _commentItemPool;

        /// <summary>
        /// Raised when the image loader reports all images loaded, with that loader as the
        /// argument.
        /// </summary>
        public Action<ImageCollectionLoader> OnImagesLoaded;
        /// <summary>
        /// Production profiles only get a section for the data types the profile import takes as
        /// assets (those MapObject.HasProductionProfile names). For other types the section is
        /// hidden and its add button gets no listener.
        /// </summary>
        public void InitBase(DataType dataType)
        {
            // Every drawer is initialized here, but the production profile drawer only gets a
            // layout and an add listener for supported data types.
            _filesDrawer.InitBase();
            _dataDrawer.InitBase(); 
            _imagesDrawer.InitBase();
            _commentsDrawer.InitBase();
            
            _documentsLayout.InitBase(_filesDrawer);
            _dataLayout.InitBase(_dataDrawer);
            if (ProductionProfileImportUi.SupportedDataTypes.Contains(dataType))
            {
                _prodProfileDrawer.InitBase();
                _prodProfileLayout.InitBase(_prodProfileDrawer, ProdLayoutType.InfoPanel);
                _prodProfileDrawer.AddFileButton.onClick.AddListener(InitProductionProfileAttachmentPopup);
            }
            else
            {
                _prodProfileDrawer.gameObject.SetActive(false);
                _prodProfileLayout.gameObject.SetActive(false);
            }
            
            // Documents, data and images share one popup. It is opened through event triggers on
            // each drawer's add button, and the callback passed with each trigger sets the
            // section.
            _attachmentPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                .GetPopup<InfoPanelAttachmentPopup>();
            _attachmentPopup.AddTrigger(_filesDrawer.AddFileButton.EnsureComponent<EventTrigger>(),
                InitDocumentAttachmentPopup);
            _attachmentPopup.AddTrigger(_dataDrawer.AddFileButton.EnsureComponent<EventTrigger>(),
                InitDataAttachmentPopup);
            _attachmentPopup.AddTrigger(_imagesDrawer.AddFileButton.EnsureComponent<EventTrigger>(),
                InitImageAttachmentPopup);

            // Comments have no popup; the add button sends the input field text directly.
            _commentsDrawer.AddFileButton.onClick.AddListener(TryUploadComment);
            // Starts with the attachment list shown and the error text hidden.
            SetHasErrors(false);
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMediumDark;

            _scrollRect.StyleScrollRect(style);
            _errorText.StyleText(TextType.Regular);
 
            _filesDrawer.SetTheme(style);
            _dataDrawer.SetTheme(style);
            // Styled even when hidden, so it already matches the theme if a later map object shows
            // it.
            _prodProfileDrawer.SetTheme(style);
            _imagesDrawer.SetTheme(style);
            _commentsDrawer.SetTheme(style);
            
            _documentsLayout.SetTheme(style);
            _dataLayout.SetTheme(style);
            _prodProfileLayout.SetTheme(style);
            
            _commentInputField.StyleInputField(style);
        }
        
        public void InitMapObject(MapObject mapObject)
        {
            _documentsLayout.InitMapObject(mapObject);
            _dataLayout.InitMapObject(mapObject);
            // The production section is shown only for objects with profiles and hidden otherwise.
            if (mapObject != null && mapObject.HasProductionProfile)
            {
                _prodProfileDrawer.gameObject.SetActive(true);
                _prodProfileLayout.gameObject.SetActive(true);
            }
            else
            {
                _prodProfileDrawer.gameObject.SetActive(false);
                _prodProfileLayout.gameObject.SetActive(false);
            }
            // Unsubscribes from the previous object first, so a reused panel stops getting that
            // object's lists and upload notices. Its production profile events are removed only
            // when it has profiles, matching how they were added.
            if (_mapObject != null)
            {
                _mapObject.OnGotDocuments -= _documentsLayout.InitFiles;
                _mapObject.OnGotDataFiles -= _dataLayout.InitFiles;
                _mapObject.OnGotImages -= InitImages;
                if (_mapObject.HasProductionProfile)
                {
                    _mapObject.OnGotProductionProfiles -= InitProductionLayout;
                    _mapObject.IsLoadingProductionProfiles.OnChanged -= SetIsLoadingProductionAttachment;
                    _mapObject.IsUploadingProductionProfile.OnFalse -= TryRefreshAttachments;
                }

                _mapObject.IsLoadingAttachments.OnChanged -= SetIsLoadingAttachments;
                _mapObject.PermissionLoader.OnPermissionLoadingFailed -= SetHasErrorsActive;
                _mapObject.IsUploadingProductionProfile.OnFalse -= TryRefreshAttachments;
                _mapObject.IsUploadingDocument.OnFalse -= TryRefreshAttachments;
                _mapObject.IsUploadingData.OnFalse -= TryRefreshAttachments;
                _mapObject.IsUploadingImage.OnFalse -= TryRefreshAttachments;
            }
            
            // A null object only detaches: nothing loads and _mapObject becomes null.
            if (mapObject != null)
            {
                mapObject.OnGotDocuments += _documentsLayout.InitFiles;
                mapObject.OnGotDataFiles += _dataLayout.InitFiles;
                mapObject.OnGotImages += InitImages;
                if (mapObject.HasProductionProfile)
                {
                    mapObject.OnGotProductionProfiles += InitProductionLayout;
                    mapObject.IsLoadingProductionProfiles.OnChanged += SetIsLoadingProductionAttachment;
                    mapObject.IsUploadingProductionProfile.OnFalse += TryRefreshAttachments;
                }

                mapObject.IsLoadingAttachments.OnChanged += SetIsLoadingAttachments;
                mapObject.PermissionLoader.OnPermissionLoadingFailed += SetHasErrorsActive;
                mapObject.IsUploadingDocument.OnFalse += TryRefreshAttachments;
                mapObject.IsUploadingData.OnFalse += TryRefreshAttachments;
                mapObject.IsUploadingImage.OnFalse += TryRefreshAttachments;
                // Starts the load, then syncs the loading and error state with the object's
                // current flags, since the change events only report later changes.
                mapObject.TryLoadAllAttachments();
                SetIsLoadingAttachments(mapObject.IsLoadingAttachments);
                SetHasErrors(mapObject.PermissionLoader.PermissionLoadingFailed);
                

                // Removed before adding so only one listener stays attached; Clear removes it.
                CommentManager.Instance.OnGotComments -= InitComments;
                CommentManager.Instance.OnGotComments += InitComments;
                // The comment section shows loading until InitComments receives the manager's
                // list.
                _commentsDrawer.SetIsLoading(true);
                CommentManager.Instance.LoadCommentsForMapObject(mapObject);
            }

            _mapObject = mapObject;
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // Reloads each time the component is enabled. Before InitMapObject has run, _mapObject
            // is null and nothing happens.
            TryRefreshAttachments();
        }
        
        private void TryRefreshAttachments()
        {
            _mapObject?.TryLoadAllAttachments();
        }
        
        private void InitImages(DocumentReferenceFull[] images)
        {
            // A new image list ends the drawer's upload state.
            _imagesDrawer.SetIsUploading(false);

            // Old views go back to the pool before the new list is drawn, so refreshes reuse the
            // same objects.
            foreach (var item in _imageItems.Values)
            {
                ImageItemPool.Return(item.Clear());
            }
            _imageItems.Clear();
            
            // Disposes the previous loader before replacing it. The new one loads thumbnails for
            // the URLs in the order of images, and each item gets its position in that order as
            // its index.
            _imagesLoader?.Dispose();
            _imagesLoader = new ImageCollectionLoader(images.Select(i=> i.Url).ToArray(), UrlSprite.LoadType.Thumbnail);
            _imagesLoader.OnImageLoaded += OnImageLoaded;
            _imagesLoader.LoadAll(Resolution.Medium);

            for (var i = 0; i < images.Length; i++)
            {
                var docRefFull = images[i];
                var index = i;
                var item = ImageItemPool.Get().Init(_imagesLoader, index, new ImageWithFileName(null, docRefFull));
                // Deleting an image reloads all attachments of the current map object.
                item.OnDeletedImage = _mapObject.TryLoadAllAttachments;
                // Only the first view per URL is kept in the dictionary, and later duplicates are
                // logged. FileCount below still counts every entry in images.
                if (!_imageItems.ContainsKey(docRefFull.Url))
                {
                    _imageItems.Add(docRefFull.Url, item);
                }
                else
                {
                    Debug.LogError($"Trying to add duplicate image urls");
                }
            }
            _imagesDrawer.FileCount = images.Length;
        }

        private bool _isDestroying;
        private void InitComments(List<Comment> comments)
        {
            // The comment manager's event can arrive after destruction has begun; such calls are
            // ignored.
            if (_isDestroying)
            {
                return;
            }
            _commentsDrawer.SetIsLoading(false);
            _commentItems.Values.ReturnToPool(CommentItemPool);
            _commentItems.Clear();
            
            // The manager's list can hold comments for other map objects, so it is filtered to the
            // current object's ContentId and ordered oldest first.
            var sorted = comments
                .Where(c => c.MapObjectId.Equals(_mapObject.ContentId))
                .OrderBy(x => x.AuditInfo.DateCreated)
                .ToArray();
            
            _commentsDrawer.SetIsUploading(false);
            _commentsDrawer.FileCount = sorted.Length;
            
            foreach (var item in sorted)
            {
                // A comment id that appears twice is drawn once.
                if (!_commentItems.ContainsKey(item.ContentId))
                {
                    var comment = CommentItemPool.Get().Init(item);
                    _commentItems.Add(item.ContentId, comment);
                }
            }

            // Empties the input after each refresh, including the one that follows an upload.
            _commentInputField.text = string.Empty;
            
            // Keeps the input below the newest comment, then rebuilds the layout at once so the
            // drawer fits the new items in this frame.
            _commentInputContainer.SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_commentsDrawer.Content);
        }

        private void InitDocumentAttachmentPopup()
        {
            // The layout's existing file names go to the popup along with the object and section.
            _attachmentPopup.InitMapObject(_mapObject, FileSection.Document, _documentsLayout.ExistingFileNames);
        }
        private void InitDataAttachmentPopup()
        {
            _attachmentPopup.InitMapObject(_mapObject, FileSection.DataFile, _dataLayout.ExistingFileNames);
        }

        private void InitProductionProfileAttachmentPopup()
        {
            // Production profiles use the import modal, set to the production profile import for
            // this map object, instead of the shared attachment popup.
            AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<ImportModal>(m =>
            {
                (m as ImportModal).SetImport(ImportModal.ImportType.ProductionProfile, true, _mapObject);
            });
        }

        private void InitImageAttachmentPopup()
        {
            // Existing image names come from the tracked views, so URLs skipped as duplicates are
            // not listed.
            _attachmentPopup.InitMapObject(_mapObject, FileSection.Image, _imageItems.Values.Select(i => i.FileName).ToArray());
        }

        private void TryUploadComment()
        {
            // Nothing is sent without a map object, or when the text is empty or only whitespace.
            if (_mapObject == null) return;
            var commentInput = _commentInputField.text;
            if (StringExtensions.IsNullOrWhitespace(commentInput)) return;
            CommentManager.Instance.CreateAndUploadComment(_mapObject, commentInput);
            // The upload state holds until InitComments receives the updated list.
            _commentsDrawer.SetIsUploading(true);
            
        }

        private void OnImageLoaded(string url, Sprite image, int index)
        {
            // Acts only once the loader reports all images loaded; earlier per-image callbacks
            // return here.
            if (!_imagesLoader.AllLoaded)
            {
                return;
            }
            OnImagesLoaded?.Invoke(_imagesLoader);
        }

        /// <summary>
        /// One flag covers documents, data and images, while production profiles have their own
        /// flag.
        /// </summary>
        private void SetIsLoadingAttachments(bool isLoading)
        {
            _filesDrawer.SetIsLoading(isLoading);
            _dataDrawer.SetIsLoading(isLoading);
            _imagesDrawer.SetIsLoading(isLoading);
        }
        
        private void SetIsLoadingProductionAttachment(bool isLoading)
        {
            _prodProfileDrawer.SetIsLoading(isLoading);
        }

        private void InitProductionLayout(Dictionary<ProfileSet, ProductionProfile[]> data)
        {
            _prodProfileLayout.InitProductionLayout(data, _mapObject, ProdLayoutType.InfoPanel);
        }

        private void SetHasErrorsActive()
        {
            SetHasErrors(true);
        }
        
        /// <summary>
        /// On errors, the error text replaces the whole scroll view.
        /// </summary>
        public void SetHasErrors(bool hasErrors)
        {
            _scrollRect.gameObject.SetActive(!hasErrors);
            _errorText.gameObject.SetActive(hasErrors);
        }


        /// <summary>
        /// InitMapObject(null) detaches from the object but leaves the comment listener, so that
        /// listener is removed here.
        /// </summary>
        public void Clear()
        {
            InitMapObject(null);
            CommentManager.Instance.OnGotComments -= InitComments;
        }
        
        [UsedImplicitlyAttribute]
        private void OnDestroy()
        {
            // Set before disposal so that comment events arriving afterwards are ignored by
            // InitComments.
            _isDestroying = true;
            _imagesLoader?.Dispose();
        }
    }
}
