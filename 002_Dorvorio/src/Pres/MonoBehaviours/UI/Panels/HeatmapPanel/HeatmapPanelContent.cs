/*
 * Holds the heatmap panel's inspector-assigned UI references and offers three operations on them:
 * styling buttons, icons, the welltop input, loading bar and text labels; switching the loading
 * state; and showing or hiding the current selection. SetIsLoading and SetHasContent both set the
 * visibility of the value range summary, so whichever of them is called last decides whether it
 * shows.
 */
using Michsky.UI.ModernUIPack;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.MonoBehaviours.UI.Components.WelltopInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.HeatmapPanel
{
    public class HeatmapPanelContent : MonoBehaviour
    {
        public Button PeriodicTableButton;
        public PeriodicTypeIcon ElementIcon;
        public TMP_Text PeriodicTableButtonText;

        public Button MoleculesButton;
        public PeriodicTypeIcon MoleculesIcon;
        public TMP_Text MoleculesButtonText;

        /// <summary>
        /// Space only adds a gap between field groups in the Unity inspector.
        /// </summary>
        [Space]
        public WelltopInput WelltopInput;

        [Space]
        public PeriodicTypeIcon SelectedElementIcon;
        public TMP_Text SelectedElementSymbol;
        public TMP_Text SelectedValueRangeSummary;
        public RectTransform SelectionContainer;

        public UIManagerProgressBarLoop LoadingBar;

        public Button ClearButton;

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleSelectable(this.PeriodicTableButton, style);
            ComponentStyling.StyleSelectable(this.MoleculesButton, style);
            this.ElementIcon.SetTheme(style);
            this.MoleculesIcon.SetTheme(style);

            this.WelltopInput.SetTheme(style);

            ComponentStyling.StyleProgressBarMainColor(this.LoadingBar, style);
            // The four labels are styled the same way in one loop, without the style argument.
            foreach (var t in new TMP_Text[] {
                this.PeriodicTableButtonText, this.MoleculesButtonText,
                this.SelectedElementSymbol, this.SelectedValueRangeSummary, })
            {
                ComponentStyling.StyleTextKeepSize(t);
            }
            ComponentStyling.StyleSelectable(this.ClearButton, style);
        }

        public void SetIsLoading(bool isLoading)
        {
            // The bar and the summary take opposite states: passing true shows the bar and hides
            // the summary.
            this.LoadingBar.gameObject.SetActive(isLoading);
            this.SelectedValueRangeSummary.gameObject.SetActive(!isLoading);
        }

        public void SetHasContent(bool hasContent)
        {
            // The container, summary and clear button are shown or hidden together.
            this.SelectionContainer.gameObject.SetActive(hasContent);
            this.SelectedValueRangeSummary.gameObject.SetActive(hasContent);
            this.ClearButton.gameObject.SetActive(hasContent);
        }
    }
}
