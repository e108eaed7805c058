using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    // Class: UrlSprite
    // Represents a sprite that can be loaded from a URL.
    // This class provides functionality to load images from a specified URL with multiple resolutions and manage
    // the loading state and the retrieval of the loaded sprite.
    public class UrlSprite : IEquatable<UrlSprite>, IDisposable
    {
        // Enum: LoadType
        // Specifies the type of content to load for the sprite.
        public enum LoadType
        {
            Thumbnail, // Load a thumbnail version of the image
            Content    // Load the full content version of the image
        }

        // Dictionary mapping resolution levels to pixel values for thumbnail images.
        private static readonly Dictionary<Resolution, int> _resolutionMap = new()
        {
            { Resolution.Thumbnail, 64 },
            { Resolution.Low, 128 },
            { Resolution.Medium, 512 },
            { Resolution.High, 720 }
        };

        // The URL from which the sprite is loaded.
        public readonly string Url;

        // Action invoked when the sprite is updated with a higher resolution.
        public Action<Sprite> OnUpdated;

        // The loaded sprite.
        public Sprite Sprite { get; private set; }

        // The highest resolution level that has been loaded for the sprite.
        public Resolution CurrentLoadedResolution { get; private set; }

        // The maximum resolution that is allowed to be loaded for the sprite.
        public Resolution CurrentMaxResolution { get; private set; }

        // The size of the sprite in bytes. Returns 0 if the sprite is not loaded.
        public int ByteSize
        {
            get
            {
                var sprite = Sprite;

                if (sprite == null)
                {
                    return 0;
                }

                var bytes = sprite.texture.Bytes();

                return bytes.Length;
            }
        }

        // High resolution image
        private Sprite _spriteHd;
        
        private const int _resHd = 1080;
        private static readonly List<Sprite> _highResSprites = new();

        // Boolean watchable indicating whether the sprite is currently being loaded.
        public readonly BoolWatchable IsLoading = new();

        // Boolean watchable indicating whether the sprite has been fully loaded.
        public readonly BoolWatchable IsLoaded = new();

        // Boolean watchable indicating whether the sprite failed to load.
        public readonly BoolWatchable FailedLoading = new();

        public bool AddCorsFix { get; set; } = true;

        // The type of content to load from the URL.
        public LoadType DownloadType { get; set; }

        /// <summary>
        /// Loads one resolution level above the current one and repeats until CurrentMaxResolution
        /// is reached. For example, going from Thumbnail to Medium takes two requests, Low and then
        /// Medium.
        /// </summary>
        private void LoadStep()
        {
            LoadResolution(CurrentLoadedResolution + 1, (sprite) =>
            {
                UpdateSprite(sprite);

                if (CurrentLoadedResolution < CurrentMaxResolution)
                {
                    LoadStep();
                }
            });
        }

        private void LoadResolution(Resolution resolution, Action<Sprite> onLoaded)
        {
            IsLoading.Value = true;

            switch (DownloadType)
            {
                case LoadType.Thumbnail:
                    // The pixel size comes from _resolutionMap, so resolution must be one of its
                    // four keys or the lookup throws.
                    Singleton<DataManager>.Instance.GetThumbnailFromUrlAsSprite(Url, sprite =>
                    {
                        IsLoading.Value = false;

                        if (sprite != null)
                        {
                            FailedLoading.Value = false;
                        }

                        // The level advances even when sprite is null, so a failed step still
                        // moves the chain forward.
                        CurrentLoadedResolution = resolution;
                        IsLoaded.Value = resolution == CurrentMaxResolution;

                        onLoaded.Invoke(sprite);
                    }, CheckForFail, _resolutionMap[resolution]);
                    break;
                case LoadType.Content:
                    // Content mode downloads the same URL at every step; the resolution level only
                    // counts the steps.
                    SessionManager.Instance.WebClient.GetContentFromUrl(Url, (req, res) =>
                    {
                        var tex = res.DataAsTexture2D;
                        var sprite = tex.GetSprite();

                        IsLoading.Value = false;

                        if (sprite != null)
                        {
                            FailedLoading.Value = false;
                        }

                        CurrentLoadedResolution = resolution;
                        IsLoaded.Value = resolution == CurrentMaxResolution;

                        onLoaded.Invoke(sprite);
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void CheckForFail()
        {
            FailedLoading.Value = true;
        }

        // Constructor: UrlSprite
        // Initializes a new instance of the UrlSprite class.
        public UrlSprite(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Clears the disposed flag so a disposed instance can load again. It only raises the
        /// target and never lowers it; a lower or equal request does nothing.
        /// </summary>
        public void UpdateResolution(Resolution maxResolution)
        {
            _isDisposed = false;

            if (CurrentLoadedResolution >= maxResolution)
            {
                return;
            }

            if (maxResolution <= CurrentMaxResolution)
            {
                return;
            }

            CurrentMaxResolution = maxResolution;

            LoadStep();
        }

        public void GetSprite(Action<Sprite> onGetSprite = null, Resolution maxResolution = Resolution.Medium)
        {
            // The callback can fire right away with the current sprite and then again through
            // OnUpdated if a load follows.
            if (Sprite && onGetSprite != null)
            {
                onGetSprite.Invoke(Sprite);
            }

            if (!IsLoaded)
            {
                if (onGetSprite != null)
                {
                    OnUpdated += onGetSprite;
                }

                UpdateResolution(maxResolution);
            }
        }

        private bool _isDisposed;

        /// <summary>
        /// Keeps only sprites wider than the current one and destroys the one it replaces. After
        /// Dispose, incoming sprites are destroyed instead of stored.
        /// </summary>
        public void UpdateSprite(Sprite sprite)
        {
            if (_isDisposed)
            {
                TryDestroySprite(sprite);
                return;
            }

            // A null sprite is ignored when a sprite is already held.
            if (Sprite != null && (sprite == null || sprite.texture.width <= Sprite.texture.width))
            {
                // The rejected sprite was never handed out, so its texture goes with it.
                if (sprite != Sprite)
                {
                    if (sprite) UnityEngine.Object.Destroy(sprite.texture);
                    TryDestroySprite(sprite);
                }

                return;
            }

            TryDestroySprite(Sprite);

            Sprite = sprite;
            OnUpdated?.Invoke(sprite);
        }

        public void GetSpriteHd(Action<Sprite> onSuccess)
        {
            if (_spriteHd)
            {
                OnSuccess(_spriteHd);
            }

            Singleton<DataManager>.Instance.GetThumbnailFromUrlAsSprite(Url, OnSuccess, null, _resHd);
            return;

            void OnSuccess(Sprite sprite)
            {
                // Remove and then Add keeps each sprite in the list only once.
                _highResSprites.Remove(sprite);
                _highResSprites.Add(sprite);
                onSuccess.Invoke(sprite);
            }
        }

        public bool Equals(UrlSprite other)
        {
            if (other == null)
            {
                return false;
            }

            return other.Url.Equals(Url);
        }

        void TryDestroySprite(Sprite sprite)
        {
            if (sprite)
            {
                UnityEngine.Object.Destroy(sprite);
            }
        }

        /// <summary>
        /// Destroys all high resolution sprites collected across every instance, since the list is
        /// static.
        /// </summary>
        public static void DiscardHighResSprites()
        {
            foreach (var sprite in _highResSprites)
            {
                if (sprite)
                {
                    UnityEngine.Object.Destroy(sprite);
                }
            }

            _highResSprites.Clear();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Sets the disposed flag first so loads still in flight destroy their results rather than
        /// storing them.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            OnUpdated = null;
            TryDestroySprite(Sprite);
            TryDestroySprite(_spriteHd);
            IsLoaded.Value = false;
            CurrentLoadedResolution = default;
            CurrentMaxResolution = default;
        }
    }
}
