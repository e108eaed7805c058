/*
 * Rearrangeable list that pairs each Slide with a SlideUiPrefab row, filled through SetSlide. It
 * styles every row held in UiItems.
 */
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Presentations;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel
{
    public class SlidesLayout : AbstractRearrangableLayout<Slide, SlideUiPrefab>
    {
        protected override SlideUiPrefab InitUi(SlideUiPrefab ui, Slide item)
        {
            // The row returned by SetSlide is the one the base layout keeps for this slide.
            return ui.SetSlide(item);
        }
 
        public void SetTheme(IUiStyle style)
        {
            foreach (SlideUiPrefab slideUi in UiItems.Values)
            {
                slideUi.SetTheme(style);
            }
        }
    }
}
