/*
 * Plain data for one news entry. Empty URLs mean NewsItemPrefab shows no image or logo, and
 * fixedImageHeight sets the content image height after download.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData
{
    public class NewsItemData
    {
        public string imageUrl = "";
        public string logoUrl = "";
        public Texture2D logo;
        public string title;
        public string publishedBy;
        public string contentDescription;
        public Texture2D contentImage;
        public string contentDate;
        public string link;
        public int fixedImageHeight = 125;
        public int textWidth = 290;
        public float height;
        public string feedSource;
    }
}
