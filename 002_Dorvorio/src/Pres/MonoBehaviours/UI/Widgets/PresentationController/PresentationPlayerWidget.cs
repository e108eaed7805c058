/*
 * Builds a small player widget whose first, previous, next and last buttons step through slides
 * via the PresentationManager singleton. InitWidget wires the clicks and applies the current theme
 * once. SetTheme2 recolors every button under the container and swaps in the icon sprites.
 */
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.PresentationController
{
    public class PresentationPlayerWidget : UiWidget
    {
        [SerializeField] private RectTransform _buttonsContainer;
        [SerializeField] private Button _firstButton;
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _lastButton;

        /// <summary>
        /// The closing target is the menu bar's "Widgets" button, looked up again on each access.
        /// </summary>
        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        protected override UiWidget InitWidget()
        {
            // The instance is read once here and captured by all four listeners.
            var presMan = PresentationManager.Instance;
            _firstButton.onClick.AddListener(() => presMan.ActivateFirstSlide());
            _previousButton.onClick.AddListener(() => presMan.ActivatePreviousSlide());
            _nextButton.onClick.AddListener(() => presMan.ActivateNextSlide());
            _lastButton.onClick.AddListener(() => presMan.ActivateLastSlide());

            SetTheme2(ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            // Recolors every Button below the container, not only the four serialized ones.
            Button[] buttons = _buttonsContainer.GetComponentsInChildren<Button>();
            foreach (Button button in buttons)
            {
                button.GetComponent<Image>().color = style.Button;
                button.SetSelectableColors(SelectableStyle.Icon);
            }
            
            // Each icon sits on the button's first child. First and last share one sprite, as do
            // previous and next.
            _firstButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.FirstLast;
            _previousButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.NextPrevious;
            _nextButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.NextPrevious;
            _lastButton.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.FirstLast;
        }

        public override WidgetPrefs GetDefaultPrefs()
        {
            // By default the widget is horizontally centered, at a normalized y of 0.2.
            return new WidgetPrefs(false, false, normalizedPos: new Vector2(0.5f, 0.2f));
        }
    }
}
