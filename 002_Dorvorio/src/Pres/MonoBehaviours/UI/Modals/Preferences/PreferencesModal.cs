/*
 * A modal that lists preference categories as text-only buttons down one side and shows one
 * category panel at a time. Init fills the category array, initialises each panel, builds a button
 * per panel named after its GameObject, subscribes a cloud map setup refresh to opening and shows
 * the first panel. SetTheme relies on Init having built the buttons, and passes the style on to
 * every listed panel. OpenAtTab opens the modal through the main canvas modal container and
 * selects a panel by index.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences
{
    public class PreferencesModal : ModalBase
    {
        [SerializeField] private TextMeshProUGUI _categoryLabel;
        [SerializeField] private RectTransform _categoryButtonContainer;

        private List<Button> _categoryButtons;

        [Header("Categories")]
        [SerializeField] private AppearencePrefCat _appearence;
        [SerializeField] private FiltersPrefCat _filter;
        [SerializeField] private MapboxPrefCat _mapbox;
        [SerializeField] private WidgetsPrefCat _widgets;
        [SerializeField] private PerformancePrefCat _performance;
        [SerializeField] private ScreenshotPrefsCat _screenshots;
        private GameObject[] _categories;

        public override string ModalHeader => "Preferences";
        public override Vector2 ModalSize => new Vector2(600f, 450f);

        public override RectTransform ClosingTarget =>
            MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Edit");

        private Image CategoryContainerBg => _categoryButtonContainer.GetComponent<Image>();

        public override void Init()
        {
            _categoryButtons = new List<Button>();
            // Array order fixes both the button order and the tab numbers that OpenTab accepts,
            // with the filter panel at index 0.
            _categories = new[]
            {
                _filter.gameObject,
                _mapbox.gameObject,
                _widgets.gameObject,
                _performance.gameObject,
                _screenshots.gameObject
            };

            _filter.Init();
            _mapbox.Init();
            _widgets.Init();
            _performance.Init();
            _screenshots.Init();

            foreach (var category in _categories)
            {
                var btn = UI.Utility.UiSetupProvider.NewButtonObject(category.name, _categoryButtonContainer,
                    category.name);
                var text = btn.transform.GetChild(0).GetComponent<TMP_Text>();
                btn.targetGraphic = text;
                text.rectTransform.offsetMin = 10 * Vector2.right;
                text.alignment = TextAlignmentOptions.MidlineLeft;
                // category is the foreach variable, which C# scopes to each iteration, so each
                // button shows its own panel.
                btn.onClick.AddListener(() => { ShowCategory(category); });
                _categoryButtons.Add(btn);
            }

            // The cloud map setups are refreshed each time the modal's IsOpen turns true.
            IsOpen.OnTrue += ApplicationSettings.RefreshCloudMapSetups;
            ShowCategory(_categories[0]);
        }

        public override void SetTheme(IUiStyle style)
        {
            _categoryLabel.StyleText(TextType.Header3);
            CategoryContainerBg.color = style.UiLight;
            CategoryContainerBg.sprite = style.UiElements.FreeWindowFill;
            CategoryContainerBg.type = Image.Type.Sliced;

            foreach (var btn in _categoryButtons)
            {
                btn.StyleLink(btn.transform.GetChild(0).GetComponent<TMP_Text>(), style);
                btn.transform.GetChild(0).GetComponent<TMP_Text>().StyleTextKeepSize();

                // The button's background Image is disabled so only the styled text shows, which
                // gives the link look.
                btn.GetComponent<Image>().enabled = false;
            }

            _filter.SetTheme(style);
            _mapbox.SetTheme(style);
            _widgets.SetTheme(style);
            _performance.SetTheme(style);
            _screenshots.SetTheme(style);
        }

        public static void OpenAtTab(Tab tab)
        {
            // The callback receives the opened modal, and the Tab value is cast to its integer to
            // pick a panel.
            AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<PreferencesModal>(m =>
                (m as PreferencesModal).OpenTab((int)tab));
        }

        public void OpenTab(int tabNumber)
        {
            // Numbers outside the category range are ignored, and the current panel stays shown.
            if (tabNumber >= 0 && tabNumber < _categories.Length)
            {
                ShowCategory(_categories[tabNumber]);
            }
        }

        public void ShowCategory(GameObject settings)
        {
            // Every panel is hidden first so that only the chosen one remains active; the label
            // then shows the chosen panel's GameObject name.
            foreach (var s in _categories)
            {
                s.SetActive(false);
            }

            settings.SetActive(true);

            _categoryLabel.text = settings.name;
        }
    }
}
