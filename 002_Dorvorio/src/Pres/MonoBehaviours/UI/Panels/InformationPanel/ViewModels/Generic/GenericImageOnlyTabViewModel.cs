using System;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab showing one image from a URL. The download starts when the first
    /// listener subscribes to InfoImageReady, so the view never misses the result.
    /// </summary>
    public class GenericImageOnlyTabViewModel
    {
        private Action<Sprite, int> _infoImageReady;
        private bool _requested;

        /// <summary>The tab header.</summary>
        public string Name { get; }

        /// <summary>Where the image is downloaded from; empty for none.</summary>
        public string Url { get; }

        /// <summary>Raised with the image (index 0) once downloaded.</summary>
        public event Action<Sprite, int> InfoImageReady
        {
            add
            {
                _infoImageReady += value;
                RequestImage();
            }
            remove => _infoImageReady -= value;
        }

        /// <summary>Raised with a message when the image cannot be had.</summary>
        public event Action<string> ImageError;

        /// <summary>From a serialized tab.</summary>
        public GenericImageOnlyTabViewModel(SerializableImageOnlyViewModel dto) : this(dto.Name, dto.Url)
        {
        }

        public GenericImageOnlyTabViewModel(string name, string url)
        {
            Name = name;
            Url = url;
        }

        /// <summary>
        /// Drops all listeners, so downloads still under way report to no one.
        /// </summary>
        public void Dispose()
        {
            _infoImageReady = null;
            ImageError = null;
        }

        private void RequestImage()
        {
            if (_requested || string.IsNullOrEmpty(Url))
                return;
            _requested = true;
            SessionManager.Instance.WebClient.GetContentFromUrl(Url, OnImage);
        }

        private void OnImage(HTTPRequest req, HTTPResponse res)
        {
            if (res != null && res.IsSuccess && res.DataAsTexture2D != null)
            {
                _infoImageReady?.Invoke(res.DataAsTexture2D.GetSprite(), 0);
            }
            else
            {
                ImageError?.Invoke($"Image could not be loaded: {Url}");
            }
        }
    }
}
