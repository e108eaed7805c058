/*
 * Keeps one UrlSprite per URL, in constructor order, and forwards every sprite update as
 * OnImageLoaded(url, sprite, index). LoadAll, LoadSingle and LoadResolution raise the target
 * resolution of matching entries, while AssignLoadedImage passes in a sprite obtained elsewhere.
 * Lookups by URL take the first match. Dispose disposes every entry and then asks Unity to unload
 * unused assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Watchables;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class ImageCollectionLoader : IDisposable
    {
        public Action<string, Sprite, int> OnImageLoaded;

        /// <summary>
        /// Entries not yet loaded appear as null, at the same index as their URL.
        /// </summary>
        public Sprite[] Images => _urlSprites.Select(u => u.Sprite).ToArray();

        /// <summary>
        /// An empty collection reports true, because All is true for no elements.
        /// </summary>
        public bool AllLoaded => _urlSprites.All(u => u.Sprite != null);

        public int CollectionCount => _urlSprites.Count;

        private readonly List<UrlSprite> _urlSprites = new();

        public UrlSprite.LoadType DownloadType { get; set; }

        public ImageCollectionLoader(string[] urls, UrlSprite.LoadType loadType = UrlSprite.LoadType.Thumbnail)
        {
            for (int i = 0; i < urls.Length; i++)
            {
                // Copies of the loop values are taken so each handler captures its own index and
                // URL rather than the shared loop variable.
                var index = i;
                var url = urls[i];

                var urlSprite = new UrlSprite(url) { DownloadType = loadType };

                urlSprite.OnUpdated += (sprite) => { OnImageLoaded?.Invoke(url, sprite, index); };

                _urlSprites.Add(urlSprite);
            }
        }

        /// <summary>
        /// An index outside the list throws from the indexer instead of returning false.
        /// </summary>
        public bool TryGetUrlSprite(int index, out UrlSprite urlSprite)
        {
            urlSprite = _urlSprites[index];
            return urlSprite != null;
        }

        public bool TryGetUrlSprite(string url, out UrlSprite urlSprite)
        {
            urlSprite = _urlSprites.FirstOrDefault(s => s.Url.Equals(url));
            return urlSprite != null;
        }

        public void AssignLoadedImage(string url, Sprite sprite)
        {
            if (TryGetUrlSprite(url, out var urlSprite))
            {
                urlSprite.UpdateSprite(sprite);
            }
        }

        public void LoadResolution(string url, Resolution resolution)
        {
            if (TryGetUrlSprite(url, out var urlSprite))
            {
                urlSprite.UpdateResolution(resolution);
            }
        }

        public Sprite GetSprite(string url)
        {
            if (!TryGetUrlSprite(url, out var urlSprite))
            {
                return null;
            }

            return urlSprite.Sprite;
        }

        public void LoadAll(Resolution maxResolution = Resolution.Medium)
        {
            foreach (var urlSprite in _urlSprites)
            {
                urlSprite.UpdateResolution(maxResolution);
            }
        }

        /// <summary>
        /// Looks the entry up again by URL, so with duplicate URLs the first matching entry loads,
        /// not necessarily the one at this index.
        /// </summary>
        public void LoadSingle(int index)
        {
            var urls = _urlSprites.Select(s => s.Url).ToArray();
            LoadSingle(urls[index]);
        }

        public void LoadSingle(string url)
        {
            _urlSprites.FirstOrDefault(s => s.Url.Equals(url))?.UpdateResolution(Resolution.Medium);
        }

        public void Dispose()
        {
            foreach (var urlSprite in _urlSprites)
            {
                urlSprite.Dispose();
            }

            Resources.UnloadUnusedAssets();
        }
    }
}
