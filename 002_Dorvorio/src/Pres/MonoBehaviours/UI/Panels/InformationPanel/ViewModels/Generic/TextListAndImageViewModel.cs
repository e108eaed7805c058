/*
 * Base for tabs that show a text list and load images. Subclasses fill Content in SetContent and
 * start image loading in SetImage. Results arrive only through the InfoImageReady and ImageError
 * events, so anything raised before a listener subscribes is lost. CheckForImages reads a content
 * listing from an HTTP response and requests each image file by URL, using AddImage as the
 * callback that turns the downloaded data into a sprite.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.API.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public abstract class TextListAndImageViewModel
    {
        protected Dictionary<string, TextWithOptionalEvent> Content;
        public event Action<UnityEngine.Sprite> InfoImageReady;
        public event Action<string> ImageError;


        protected TextListAndImageViewModel()
        {
            Content = new Dictionary<string, TextWithOptionalEvent>();
        }


        protected abstract void SetContent();
        protected abstract void SetImage();


        /// <summary>
        /// The live dictionary is returned, so callers see and share any changes to it.
        /// </summary>
        public IDictionary<string, TextWithOptionalEvent> GetContent()
        {
            return Content;
        }

        protected void AddImage(HTTPRequest req, HTTPResponse res)
        {
            // Only a successful response raises InfoImageReady.
            if (res.IsSuccess)
            {
                var image = res.DataAsTexture2D.GetSprite();
                InfoImageReady?.Invoke(image);
            }
        }

        protected void AddImage(UnityEngine.Texture2D image)
        {
            // Unity's overloaded null check also treats a destroyed texture as null, so that case
            // raises ImageError too.
            if (image != null)
            {
                var sprite = image.GetSprite();
                InfoImageReady?.Invoke(sprite);
            }
            else
            {
                ImageError?.Invoke("Sprite missing.");
            }
        }

        protected void AddImage(UnityEngine.Sprite image)
        {
            if (image != null)
            {
                InfoImageReady?.Invoke(image);
            }
            else
            {
                ImageError?.Invoke("Sprite missing.");
            }
        }

        protected void CheckForImages(HTTPRequest req, HTTPResponse res)
        {
            if (res.IsSuccess)
            {
                var files = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);
                // Each image file gets its own request, so a listing with three images can raise
                // InfoImageReady three times.
                foreach (var file in files.result.files)
                {
                    var fileName = file.fileName.ToLower();
                    // The extension test ignores case, so "Photo.JPEG" matches while "notes.pdf"
                    // is skipped.
                    if (fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                        fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))

                    {
                        SessionManager.Instance.WebClient.GetContentFromUrl(file.url, AddImage);
                    }
                }

                // ImageError is raised here only when the listing holds no files at all.
                if (files.result.files.Length == 0)
                {
                    ImageError?.Invoke("No images added.");
                }
            }
            else
            {
                ImageError?.Invoke("No images added.");
            }
        }
    }
}
