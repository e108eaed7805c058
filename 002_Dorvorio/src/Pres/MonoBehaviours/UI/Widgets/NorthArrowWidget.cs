/*
 * Drives the north-arrow widget. On init it finds the scene's NorthArrowPrefab, themes the prefab
 * and the 2D arrow parts, and shows the style saved in user preferences. UpdateImage switches
 * between the child style objects. Style 0 hides the 2D background and re-runs the prefab's Init
 * with the current theme, so the cached arrow materials are fetched and coloured again. The other
 * styles show the background. SetTheme2 colours both the prefab and the 2D letters, parts and
 * background.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
	public class NorthArrowWidget : UiWidget
	{
        private NorthArrowPrefab _prefab;
        [SerializeField] private GameObject[] styles;
        [SerializeField] private TMP_Text[] letters;
        [SerializeField] private Image[] blackParts;
        [SerializeField] private Image[] whiteParts;
        [SerializeField] private Image background;

        protected override RectTransform ClosingTarget
        {
            // Returns the "Widgets" menu button of the main taskbar.
            get { return MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets"); }
        }

        protected override bool HasSettings => true;

        protected override UiWidget InitWidget()
        {
            IUiStyle style = ApplicationSettings.Theme.UiStyle;
            
            // FindObjectOfType returns the first active NorthArrowPrefab in the loaded scenes. The
            // widget assumes one exists, since Init is called on it directly.
            _prefab = FindObjectOfType<NorthArrowPrefab>();
            _prefab.Init(style);
            
            SetTheme2(style);
            UpdateImage(ApplicationSettings.UserPreferences.NorthArrowStyle);
            
            return this;
        }

        /// <summary>
        /// Clamps only from above: with three styles, index 5 becomes 2, then every style is
        /// deactivated and styles[2] alone is activated, with the background shown.
        /// </summary>
        public void UpdateImage(int index)
        {
            if (index >= styles.Length)
            {
                index = styles.Length - 1;
            }
            
            foreach (GameObject style in styles)
            {
                style.SetActive(false);
            }
            
            styles[index].SetActive(true);

            if (index == 0)
            {
                background.gameObject.SetActive(false);
                
                IUiStyle style = ApplicationSettings.Theme.UiStyle;
                _prefab.Init(style);
            }
            else
            {
                background.gameObject.SetActive(true);
            }
        }

        protected override void SetTheme2(IUiStyle style)
        {
            // The null-conditional skips the prefab until InitWidget has found it.
            _prefab?.SetTheme(style);

            foreach (TMP_Text letter in letters)
            {
                letter.color = style.IconColor;
            }

            foreach (Image image in blackParts)
            {
                image.color = style.IconColor;

                // GetComponentsInChildren also returns the image itself, so it is coloured twice;
                // nested images get the same icon colour.
                foreach (Image child in image.GetComponentsInChildren<Image>())
                {
                    child.color = style.IconColor;
                }
            }
            
            foreach (Image image in whiteParts)
            {
                // The white parts use the icon colour through ColorTools.Alpha with 0.13. The
                // background uses the dark UI colour with 0.85.
                image.color = ColorTools.Alpha(style.IconColor, 0.13f);
            }

            background.color = ColorTools.Alpha(style.UiDark, 0.85f);
        }

        public override WidgetPrefs GetDefaultPrefs()
        {
            // Fixed defaults used when no saved preferences apply.
            return new WidgetPrefs(true, false, new Vector2(1f, 0f));
        }
    }
}
