using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// The core photos of a wellbore: each photo's title, image url and the depth interval it
    /// shows, and one image loader over all of them.
    /// </summary>
    public class CorePhotos : IWellMetadataObject
    {
        /// <summary>
        /// One core photo. When the row has no depths, they are read from the title's "top-base"
        /// numbers (e.g. "2680-2685m").
        /// </summary>
        public class CorePhoto
        {
            [JsonProperty("Core Photo Title")] public string CorePhotoTitle { get; set; }
            [JsonProperty("Image Url")] public string ImageUrl { get; set; }
            [JsonProperty("Top Depth")] public float DepthTop { get; set; }
            [JsonProperty("Base Depth")] public float DepthBottom { get; set; }

            internal void ReadDepthsFromTitle()
            {
                if (DepthTop != 0f || DepthBottom != 0f || string.IsNullOrEmpty(CorePhotoTitle))
                {
                    return;
                }
                Match match = Regex.Match(CorePhotoTitle, @"(\d+(?:[.,]\d+)?)\s*-\s*(\d+(?:[.,]\d+)?)");
                if (match.Success)
                {
                    DepthTop = float.Parse(match.Groups[1].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    DepthBottom = float.Parse(match.Groups[2].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        private ImageCollectionLoader _imageCollection;

        public CorePhoto[] Collection { get; private set; } = Array.Empty<CorePhoto>();
        public PlotItemType Type => PlotItemType.CorePhoto;
        public string Source { get; private set; }
        public bool HasData => Collection.HasContent();

        /// <summary>The loader of the photos' images, in Collection order, made on first use.</summary>
        public ImageCollectionLoader ImageCollection =>
            _imageCollection ??= new ImageCollectionLoader(Collection.Select(p => p.ImageUrl).ToArray());

        public bool SetData(WellMetadata source)
        {
            Source = source.Source;
            try
            {
                Collection = WelltopBase.ParseRows<CorePhoto>(source.Values, "CorePhotos");
                foreach (CorePhoto photo in Collection)
                {
                    photo.ReadDepthsFromTitle();
                }
                _imageCollection?.Dispose();
                _imageCollection = null;
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing core photos.\n{e}");
                return false;
            }
        }
    }
}
