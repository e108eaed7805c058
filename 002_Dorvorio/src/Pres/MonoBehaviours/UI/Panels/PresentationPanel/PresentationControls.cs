/*
 * Connects the four slide-navigation buttons to the PresentationManager singleton and styles them
 * from a UI style. Init is the only place listeners are added, so it must run before the buttons
 * do anything. SetTheme can run at any time: it styles every active child Button, then gives the
 * four known buttons their direction icons.
 */
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel
{
    public class PresentationControls : MonoBehaviour
    {
        [SerializeField] private Button _firstBtn;
        [SerializeField] private Button _previousBtn;
        [SerializeField] private Button _nextBtn;
        [SerializeField] private Button _lastBtn;

        public void Init()
        {
            // The manager instance is read once and captured by all four lambdas. Each Init call
            // adds another set of listeners, so calling it twice makes every click fire twice.
            var presMan = PresentationManager.Instance;
            _firstBtn.onClick.AddListener(() => presMan.ActivateFirstSlide());
            _previousBtn.onClick.AddListener(() => presMan.ActivatePreviousSlide());
            _nextBtn.onClick.AddListener(() => presMan.ActivateNextSlide());
            _lastBtn.onClick.AddListener(() => presMan.ActivateLastSlide());
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (Button button in transform.GetComponentsInChildren<Button>())
            {
                button.SetSelectableColors(SelectableStyle.Standard);
                button.SetButtonSprite();
                // Each button's icon must be an Image on its first child, or GetChild(0) throws.
                // First/last share one sprite and next/previous share another.
                button.transform.GetChild(0).GetComponent<Image>().color = style.IconColor;
            }

            _firstBtn.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.FirstLast;
            _previousBtn.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.NextPrevious;
            _nextBtn.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.NextPrevious;
            _lastBtn.transform.GetChild(0).GetComponent<Image>().sprite = style.UiIcons.FirstLast;
        }
    }
}
