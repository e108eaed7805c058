/*
 * Wraps one cuttings image strip's name, URL and image type, and owns a UrlSprite built from the
 * URL that loads and returns the picture. Dispose releases that sprite.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Wrapper for a CuttingsImageStrip's metadata stored in the cloud.
    /// </summary>
    public class CuttingsImageStrip: IDisposable
    {
        public readonly UrlSprite UrlSprite;
        public string ImageName { get; }
        public string ImageUrl { get; }
        public FloatRange DepthRange { get; }
        public CuttingsImageType ImageType { get; }
        
        public CuttingsImageStrip(string imageName, string imageUrl, CuttingsImageType imageType)
        {
            ImageName = imageName;
            ImageUrl = imageUrl;
            ImageType = imageType;

            // The loader is created once in the constructor and kept in a readonly field, so every
            // GetSprite call on this strip goes through the same UrlSprite.
            UrlSprite = new UrlSprite(imageUrl) { DownloadType = UrlSprite.LoadType.Content };
        }

        public void GetSprite(Action<Sprite> onSuccess)
        {
            // Always asks for the medium resolution; onSuccess gets the sprite when UrlSprite
            // delivers it, which may be after this call returns.
            UrlSprite.GetSprite(onSuccess, MonoBehaviours.UI.Popups.Resolution.Medium);
        }
        
        public void Dispose()
        {
            UrlSprite.Dispose();
        }
    }
}
