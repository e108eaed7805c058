/*
 * Feeds attribute row models into the shared table-view layout, where each model becomes an
 * AttributeColorListItem row with a fixed height of 24.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Components;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class AttributeColorLayout : AbstractTableViewLayout<AttributeColorItemUiModel, AttributeColorListItem>
    {
        public void InitLayout(IEnumerable<AttributeColorItemUiModel> attributeName)
        {
            SetLayout(attributeName);
        }

        protected override float GetRowHeight(int index) => 24;

    }
}
