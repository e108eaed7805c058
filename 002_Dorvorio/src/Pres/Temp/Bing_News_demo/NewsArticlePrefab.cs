/*
 * Holds the texts, image and link button of one news card. Init fills the texts and wires the
 * button, and the caller sets the image sprite later, when its download finishes.
 */
namespace Dorvorio.Pres.Temp.Bing_News_demo
{
    #region

    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    #endregion

    public class NewsArticlePrefab : MonoBehaviour
    {
        public TMP_Text Title;
        public TMP_Text Url;
        public TMP_Text Description;
        public TMP_Text Publisher;
        public Image Image;
        public Button UrlButton;

        public void Init(string title, string url, string description, string publisher)
        {
            Title.text       = title;
            Url.text         = url;
            Description.text = description;
            Publisher.text   = publisher;
            // The listener reads Url.text at click time, so it opens whatever URL the card
            // currently shows.
            UrlButton.onClick.AddListener(() => { Application.OpenURL(Url.text); });
        }
    }
}
