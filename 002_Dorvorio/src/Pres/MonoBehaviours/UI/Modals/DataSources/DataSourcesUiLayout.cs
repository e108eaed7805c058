/*
 * Lays out data source rows in a table whose row heights come from each model's UiHeight, and
 * redraws a row when its height changes.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
    public class DataSourcesUiLayout : AbstractTableViewLayout<DataSourceUiModel, DataSourceLoaderUi>
    {
        public void SetList(System.Collections.Generic.IEnumerable<DataSourceUiModel> dataSources)
        {
            // An array is reused as it is; any other sequence is copied once.
            var dataArray = dataSources as DataSourceUiModel[] ?? dataSources.ToArray();
            for (int i = 0; i < dataArray.Length; i++)
            {
                // Each closure needs its own copy, because all iterations share the loop variable
                // i.
                int index = i;
                // Assigning replaces any handler set by an earlier SetList, so only the latest
                // index is used.
                dataArray[i].UiHeight.OnValueChanged = () =>
                {
                    UpdateRowHeight(index);
                };
            }
            SetLayout(dataArray);
        }

        protected override float GetRowHeight(int index)
        {
            return Data[index].UiHeight;
        }
    }
}
