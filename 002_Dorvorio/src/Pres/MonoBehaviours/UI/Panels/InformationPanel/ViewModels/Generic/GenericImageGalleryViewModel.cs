using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab showing several images from URLs, one slot per URL. The downloads start
    /// when the first listener subscribes to InfoImageReady; each image arrives with its URL's
    /// index.
    /// </summary>
    public class GenericImageGalleryViewModel
    {
        private Action<Sprite, int> _infoImageReady;
        private bool _requested;

        /// <summary>The tab header.</summary>
        public string Name { get; }

        /// <summary>The image URLs, in slot order.</summary>
        public List<string> Urls { get; }

        /// <summary>What the photo list is told its images come from: this view model.</summary>
        public object ImageLoader => this;

        /// <summary>Raised with each downloaded image and its slot index.</summary>
        public event Action<Sprite, int> InfoImageReady
        {
            add
            {
                _infoImageReady += value;
                RequestImages();
            }
            remove => _infoImageReady -= value;
        }

        /// <summary>Raised with a message for each image that cannot be had.</summary>
        public event Action<string> ImageError;

        /// <summary>From a serialized tab.</summary>
        public GenericImageGalleryViewModel(SerializableImageGalleryViewModel dto)
        {
            Name = dto.Name;
            Urls = dto.Urls ?? new List<string>();
        }

        /// <summary>
        /// Drops all listeners, so downloads still under way report to no one.
        /// </summary>
        public void Dispose()
        {
            _infoImageReady = null;
            ImageError = null;
        }

        private void RequestImages()
        {
            if (_requested)
                return;
            _requested = true;
            for (var i = 0; i < Urls.Count; i++)
            {
                var index = i;
                var url = Urls[i];
                if (string.IsNullOrEmpty(url))
                {
                    ImageError?.Invoke("Missing image url.");
                    continue;
                }

                SessionManager.Instance.WebClient.GetContentFromUrl(url, (req, res) =>
                {
                    if (res != null && res.IsSuccess && res.DataAsTexture2D != null)
                        _infoImageReady?.Invoke(res.DataAsTexture2D.GetSprite(), index);
                    else
                        ImageError?.Invoke($"Image could not be loaded: {url}");
                });
            }
        }
    }
}
