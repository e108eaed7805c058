/*
 * Binds ColorMapping items to pooled ColorSectionSubOption rows in a rearrangeable layout and
 * passes theme changes on to each row.
 */
using Dorvorio.Models.Colors;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
    public class SubOptionLayout : AbstractRearrangableLayout<ColorMapping, ColorSectionSubOption>
    {
        /// <summary>
        /// Reuses a row for a mapping; SetSubOption re-initializes it and activates it.
        /// </summary>
        protected override ColorSectionSubOption InitUi(ColorSectionSubOption ui, ColorMapping item)
        {
            return ui.SetSubOption(item);
        }
        
        public void SetTheme(IUiStyle style)
        {
            foreach (ColorSectionSubOption ui in UiItems.Values)
            {
                ui.SetTheme(style);
            }
        }

    }
}
