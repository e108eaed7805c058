/*
 * Builds one button per theme listed on the scene's MainSceneInit, and clicking a button activates
 * that theme through ApplicationSettings. Each button is painted with the colours, fill sprite and
 * font colour of the theme it stands for, so the list previews every theme rather than following
 * the active one. Each call to Init instantiates a new set of buttons.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class AppearencePrefCat : MonoBehaviour
    {   
        [SerializeField] private RectTransform _themesContainer;
        [SerializeField] private Button _themeButtonPrefab;
        
        public RectTransform RectTransform => GetComponent<RectTransform>();
        
        public void Init()
        {
            var mainSceneInit = FindObjectOfType<MainSceneInit>();
            for (int i = 0; i < mainSceneInit.Themes.Length; i++)
            {
                // Copy of the loop counter so that each click handler captures its own index;
                // without it the lambda would see the shared i after the loop has finished.
                var themeIndex = i;
                var themeButton = Instantiate(_themeButtonPrefab, _themesContainer);
                themeButton.onClick.AddListener(() =>
                {
                    ApplicationSettings.ActivateTheme(new ThemeFromScriptableObject(
                        FindObjectOfType<MainSceneInit>().Themes[themeIndex], themeIndex));
                });
                
                var theme = mainSceneInit.Themes[i];

                var uiStyle = new ThemeFromScriptableObject(theme, themeIndex).UiStyle;
                themeButton.SetSelectableColorsCustom(uiStyle.UiDark, uiStyle.UiActivePrimary, uiStyle.UiActiveSecondary);

                var rt = themeButton.RectTr();
                // The prefab is expected to hold a text label at child 0 and a colour swatch Image
                // at child 1.
                rt.GetComponent<Image>().sprite = uiStyle.UiElements.ButtonFill;
                rt.GetChild(0).GetComponent<TextMeshProUGUI>().text = theme.name;
                rt.GetChild(0).GetComponent<TextMeshProUGUI>().color = uiStyle.UiMainFontColor;
                rt.GetChild(1).GetComponent<Image>().color = uiStyle.UiActivePrimary;
            }
        }

        public void SetTheme(IUiStyle style)
        {
        }
    }
}
