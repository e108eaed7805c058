/*
 * Tracks which uploaded content item supplies an image and turns its id into a loadable sprite.
 * Assigning an id notifies OnReferenceChanged and starts an asynchronous search of the item's
 * document references; the first one with an image extension gives the URL that AssignImageUrl
 * wraps in a new UrlSprite, which downloads only while keep-loaded is on. UploadNewImage uploads
 * new bytes under a fresh id and then resolves it the same way. IsLoading combines a pending
 * upload with the current UrlSprite's own loading flag.
 */
using System;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Resolution = Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution;

namespace Dorvorio.Pres.Presentations
{
    public class ImageReference : IDisposable
    {
        public System.Guid Id { get; private set; }
        /// <summary>
        /// Raised with the new id on every assignment, including Guid.Empty from ClearImage.
        /// </summary>
        public Action<System.Guid> OnReferenceChanged;

        [CanBeNull] private UrlSprite _urlSprite;
        [CanBeNull] public string Url => _urlSprite?.Url;
        /// <summary>
        /// Read when a UrlSprite is created or a load is requested; delegates combine by value, so
        /// handlers added later are not attached to an existing UrlSprite.
        /// </summary>
        [CanBeNull] public Action<Sprite> OnSpriteUpdated;
        /// <summary>
        /// When false, a newly created UrlSprite is not asked to download.
        /// </summary>
        private bool _keepLoaded;
        public readonly BoolWatchable IsLoading = new BoolWatchable();
        /// <summary>
        /// True from the start of UploadNewImage until its upload or lookup ends.
        /// </summary>
        private readonly BoolWatchable _hasPendingDataUpload = new BoolWatchable();

        /// <summary>
        /// Recomputed when the pending-upload flag changes and on each UrlSprite update; true if an
        /// upload is pending or the current UrlSprite reports loading.
        /// </summary>
        private void RefreshIsLoading()
        {
            BoolWatchable urlSpriteLoading = _urlSprite?.IsLoading;
            IsLoading.Value = _hasPendingDataUpload.Value || (urlSpriteLoading != null && urlSpriteLoading.Value);
        }

        /// <summary>
        /// Guid.Empty marks no image; only a non-empty id triggers a URL lookup.
        /// </summary>
        public bool HasValidId => !Id.Equals(System.Guid.Empty);

        public ImageReference(System.Guid contentId)
        {
            // Subscribed before AssignId so the pending flag drives IsLoading from its first
            // change.
            _hasPendingDataUpload.OnValueChanged += RefreshIsLoading;
            AssignId(contentId);
        }

        public void SetKeepSpriteLoaded(bool keepLoaded)
        {
            _keepLoaded = keepLoaded;
            if (_keepLoaded)
            {
                // Does nothing while no UrlSprite exists yet; AssignImageUrl starts the load once
                // the URL arrives.
                _urlSprite?.GetSprite(OnSpriteUpdated);
            }
            else
            {
                // The UrlSprite is disposed but still referenced, so Url stays available.
                _urlSprite?.Dispose();
            }
        }

        internal void AssignId(System.Guid id)
        {
            Id = id;
            // Listeners hear of the new id at once; the URL follows later, when the search
            // answers.
            OnReferenceChanged?.Invoke(id);
            if (HasValidId)
            {
                GetImageUrl(id, AssignImageUrl);
            }
        }

        /// <summary>
        /// Replaces the current UrlSprite with one that has an empty URL and wraps the given
        /// texture directly; Id is left unchanged.
        /// </summary>
        public void SetOldSlideImageFix(Texture2D tex)
        {
            _urlSprite?.Dispose();
            _urlSprite = new UrlSprite("");
            _urlSprite.DownloadType = UrlSprite.LoadType.Content;
            _urlSprite.UpdateSprite(tex.GetSprite());
        }

        [CanBeNull]
        public Sprite GetImage()
        {
            // Returns null when no UrlSprite exists yet, for example after ClearImage or before the
            // URL lookup has answered.
            return _urlSprite?.Sprite;
        }

        private void AssignImageUrl(string url)
        {
            // The previous handlers and maximum resolution carry over to the replacement, with
            // Medium when there was no UrlSprite.
            Action<Sprite> previousOnUpdated = _urlSprite?.OnUpdated;
            Resolution resolution = _urlSprite?.CurrentMaxResolution ?? Resolution.Medium;
            _urlSprite?.Dispose();
            _urlSprite = new UrlSprite(url);
            _urlSprite.DownloadType = UrlSprite.LoadType.Content;
            // Combines the current OnSpriteUpdated value with the carried handlers; later changes
            // to OnSpriteUpdated do not reach this UrlSprite.
            _urlSprite.OnUpdated = previousOnUpdated + OnSpriteUpdated;
            _urlSprite.OnUpdated += _ => RefreshIsLoading();
            if (_keepLoaded)
            {
                // No callback is passed because OnUpdated already carries the listeners.
                _urlSprite.GetSprite(null, resolution);
            }
        }

        public void UploadNewImage(string fileName, byte[] imageData, System.Guid presentationId)
        {
            _hasPendingDataUpload.Value = true;
            // A new random Guid becomes the content id for the upload.
            System.Guid contentId = System.Guid.NewGuid();
            Singleton<DataManager>.Instance.UploadDocumentAndCreateImageMapping(contentId, presentationId, ContentTypeConstants.Presentation, string.Empty, string.Empty, imageData, fileName, string.Empty, SessionManager.Instance.CurrentUserInfo.EmailAddress, success =>
            {
                if (!success)
                {
                    // A failed upload only clears the pending flag; Id and the current image stay
                    // as they were.
                    _hasPendingDataUpload.Value = false;
                    Debug.LogError("ImageReference.UploadNewImage was unsuccessful");
                    return;
                }

                Debug.Log("UploadNewImage.ImageUploadFinished");
                // AssignId starts its own URL lookup besides the search below.
                AssignId(contentId);
                
                SearchFilterDto searchFilter = new SearchFilterDto(new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.DocRef), new QueryParameterDto("and", "ContentId", "=", contentId));
                SessionManager.Instance.WebClient.Search(searchFilter, (req, res) =>
                {
                    if (res.IsSuccess)
                    {
                        Debug.Log("UploadNewImage.ImageUploadFinished: SessionManager.Instance.WebClient.Search");
                        foreach (DocumentReferenceFull documentReference in JsonConvert.DeserializeObject<GetDocumentReferenceModel>(res.DataAsText).result.Select(x => new DocumentReferenceFull(x)).ToList())
                        {
                            if (SlideGraphicsOverlay.HasImageExtension(documentReference.Extension))
                            {
                                string url = documentReference.Url;
                                AssignImageUrl(url);
                                _hasPendingDataUpload.Value = false;
                                Debug.Log("UploadNewImage.ImageUploadFinished: found image");
                                return;
                            }
                        }
                    }
                    // Reached when the search fails or finds no image document, so the pending
                    // flag is cleared either way.
                    _hasPendingDataUpload.Value = false;
                });

            });
        }

        /// <summary>
        /// Drops the sprite and the id and notifies listeners with Guid.Empty; the keep-loaded
        /// setting stays for the next image.
        /// </summary>
        public void ClearImage()
        {
            _urlSprite?.Dispose();
            _urlSprite = null;
            Id = System.Guid.Empty;
            OnReferenceChanged?.Invoke(Id);
        }

        /// <summary>
        /// Clears only IsLoading listeners; OnReferenceChanged and OnSpriteUpdated keep theirs.
        /// </summary>
        public void RemoveAllListeners()
        {
            IsLoading.RemoveAllListeners();
        }

        public void Dispose()
        {
            // Same as turning keep-loaded off: the UrlSprite is disposed and later URL assignments
            // start no download.
            SetKeepSpriteLoaded(false);
        }

        /// <summary>
        /// Needs no instance; only the first document with an image extension counts, and if the
        /// request fails or none qualifies, onGotUrl is never called.
        /// </summary>
        public static void GetImageUrl(System.Guid contentId, Action<string> onGotUrl)
        {
            SearchFilterDto searchFilter = new SearchFilterDto(new QueryParameterDto("and", "ContentType", "=", ContentTypeConstants.DocRef), new QueryParameterDto("and", "ContentId", "=", contentId));
            SessionManager.Instance.WebClient.Search(searchFilter, (req, res) =>
            {
                if (res.IsSuccess)
                {
                    foreach (DocumentReferenceFull documentReference in JsonConvert.DeserializeObject<GetDocumentReferenceModel>(res.DataAsText).result.Select(x => new DocumentReferenceFull(x)).ToList())
                    {
                        if (SlideGraphicsOverlay.HasImageExtension(documentReference.Extension))
                        {
                            string url = documentReference.Url;
                            onGotUrl?.Invoke(url);
                            return;
                        }
                    }
                }
            });
        }
    }
}
