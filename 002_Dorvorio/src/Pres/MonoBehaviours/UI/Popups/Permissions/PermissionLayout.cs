/*
 * Lays out PermissionItemUiModel rows as UserPermissionPrefab items in a table view, passing the
 * data straight to SetLayout.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    public class PermissionLayout : AbstractTableViewLayout<PermissionItemUiModel, UserPermissionPrefab>
    {
        public void InitLayout(IEnumerable<PermissionItemUiModel> data)
        {
            SetLayout(data);
        }

        /// <summary>
        /// Every row is 26 high, whatever its index.
        /// </summary>
        protected override float GetRowHeight(int index)
        {
            return 26;
        }
    }
}
