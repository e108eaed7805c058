/*
 * A table row that renders one NewsItemData: title, publisher, description, date, a link button,
 * an optional content image and a source logo. Init fills the text at once and defers both
 * downloads by a frame. Logos are cached in the news feed manager's dictionary by URL, so rows
 * sharing a logo URL reuse one texture. Downloads run as coroutines on this row and stop when it
 * is disabled. Theme subscription is renewed on each Init and removed on destroy.
 */
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsItemsData;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel
{
    public class NewsItemPrefab : TableViewRow<NewsItemData>
    {
        public Image logo;
        public TMPro.TMP_Text title;
        public TMPro.TMP_Text publishedBy;
        public TMPro.TMP_Text contentDescription;
        public Image contentImage;
        public TMPro.TMP_Text contentDate;
        public Image headerBackground;
        public Image contentBackground;
        public NewsItemData newsItemData;
        public Button openLinkButton;

        /// <summary>
        /// Yields until the request finishes, then calls the callback once with the texture, or
        /// with null for an empty URL or a failed request.
        /// </summary>
        public IEnumerator DownloadImage(string url, Action<Texture2D> callback)
        {
            Texture2D texture = null;
            if (!string.IsNullOrEmpty(url))
            {
                UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                }
                else
                {
                    Debug.LogError("Failed to load image: " + request.error);
                }
            }
            callback(texture);
        }

        private Texture2D GetLogoFromManager()
        {
            Texture2D logoTexture;
            // Returns null on a cache miss.
            var tryToGetLogo = DataManagerFactory.GetNewsFeedManager().LogosDictionary().TryGetValue(newsItemData.logoUrl, out logoTexture);
            return tryToGetLogo ? logoTexture : null;
        }

        public void AssignLogo(Texture2D texture)
        {
            // The sprite covers the whole texture with a centred pivot.
            logo.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        public override void Init(NewsItemData data)
        {
            newsItemData = data;

            if (logo != null)
            {
                // The logo stays hidden until a cached or downloaded texture is assigned.
                logo.gameObject.SetActive(false);
            }

            if (newsItemData.imageUrl != "")
            {
                contentImage.gameObject.SetActive(true);
                // The image slot is kept active but fully transparent, so it takes its space
                // before the texture arrives.
                contentImage.color = new Color(0, 0, 0, 0);
            }
            else
            {
                contentImage.gameObject.SetActive(false);
            }

            // Ensures that the users can scroll though the newsfeef without the images severely bottlenecking the user experience.
            InputHandler.Instance.CallNextFrame(()=>
            {
                // activeInHierarchy is checked because Unity cannot start a coroutine on an
                // inactive GameObject, and the row may have been hidden during the deferred frame.
                if (newsItemData.imageUrl != "" && gameObject.activeInHierarchy)
                {
                    StartCoroutine(DownloadImage(newsItemData.imageUrl, texture =>
                    {
                        if (texture != null)
                        {
                            contentImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                            contentImage.color = new Color(255, 255, 255, 255);

                            RectTransform rectTransform = contentImage.rectTransform;
                            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Min(texture.height, 300));

                            contentImage.gameObject.SetActive(true);
                            // The final height is the item's fixedImageHeight, 125 unless the data
                            // sets another value.
                            contentImage.rectTransform.sizeDelta = new Vector2(contentImage.rectTransform.sizeDelta.x, newsItemData.fixedImageHeight);
                        }
                    }));
                }

                if (newsItemData.logoUrl != "" && gameObject.activeInHierarchy)
                {
                    var cachedLogo = GetLogoFromManager();
                    if(cachedLogo != null)
                    {
                        logo.sprite = Sprite.Create(cachedLogo, new Rect(0, 0, cachedLogo.width, cachedLogo.height), new Vector2(0.5f, 0.5f));
                        logo.gameObject.SetActive(true);
                        // A cache hit returns from the deferred callback only; the content image
                        // download above has already started.
                        return;
                    }

                    StartCoroutine(DownloadImage(newsItemData.logoUrl, texture =>
                    {
                        if (texture != null)
                        {
                            logo.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                            logo.gameObject.SetActive(true);
                        }

                        // Checked because several rows with the same logo URL can be downloading
                        // at once, and Dictionary.Add throws on a duplicate key.
                        if (!DataManagerFactory.GetNewsFeedManager().LogosDictionary().ContainsKey(newsItemData.logoUrl))
                        {
                            DataManagerFactory.GetNewsFeedManager().LogosDictionary().Add(newsItemData.logoUrl, texture);
                        }
                    }));
                }


            }, 1);

            title.text = newsItemData.title;
            publishedBy.text = newsItemData.publishedBy;
            contentDescription.text = newsItemData.contentDescription;
            contentDate.text = newsItemData.contentDate;

            // Cleared so a row given new data opens only the current link; the lambda reads
            // newsItemData at click time.
            openLinkButton.onClick.RemoveAllListeners();
            openLinkButton.onClick.AddListener(() => Application.OpenURL(newsItemData.link));

            SetTheme(ApplicationSettings.Theme.UiStyle);
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
            // Removing first keeps exactly one subscription however many times Init runs, since
            // removing an absent delegate does nothing.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        private void OnDisable()
        {
            // Cancels pending downloads; a stopped DownloadImage never calls its callback.
            StopAllCoroutines();
        }

        private void OnThemeChanged(ITheme theme) => SetTheme(theme.UiStyle);

        private void OnDestroy() => ApplicationSettings.OnSetTheme -= OnThemeChanged;

        public override void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(title, TextType.Header3);
            ComponentStyling.StyleText(publishedBy, TextType.Regular);
            ComponentStyling.StyleText(contentDescription, TextType.Regular);
            ComponentStyling.StyleText(contentDate, TextType.Regular);
            // Same index rule as the panel header: index 1 uses Button, others UiDark.
            if(ApplicationSettings.Theme.Index == 1)
            {
                headerBackground.color = style.Button;
            }
            else
            {
                headerBackground.color = style.UiDark;
            }
            
            contentBackground.color = style.UiMedium;
        }
    }
}
