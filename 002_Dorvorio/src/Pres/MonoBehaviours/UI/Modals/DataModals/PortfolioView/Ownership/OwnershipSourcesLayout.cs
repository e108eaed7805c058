/*
 * Fills a rearrangeable list with OwnershipSourceUi rows for OwnershipSetState items: BaseInitUi
 * runs a row's setup, InitUi binds it to a state, and SetTheme restyles every row.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership
{
    public class OwnershipSourcesLayout : AbstractRearrangableLayout<OwnershipSetState, OwnershipSourceUi>
    {
        protected override OwnershipSourceUi BaseInitUi(OwnershipSourceUi ui)
        {
            ui.BaseInit();

            return ui;
        }

        protected override OwnershipSourceUi InitUi(OwnershipSourceUi ui, OwnershipSetState state)
        {
            ui.Init(state);
            return ui;
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var entry in LayoutUiItems)
            {
                entry.SetTheme(style);
            }
        }
    }
}
