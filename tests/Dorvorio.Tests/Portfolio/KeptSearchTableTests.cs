using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using Dorvorio.Player;
using Dorvorio.Tests.Api;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Portfolio
{
    /// <summary>
    /// A table that keeps its search over new data, as the portfolio view's hierarchy does, without the optional
    /// search field.
    /// </summary>
    public class KeptSearchTableTests
    {
        [Fact]
        public void ATableThatKeepsItsSearchWithoutASearchFieldShowsItsRows()
        {
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            var builder = ProgramUi.Builder();
            var layout = builder.AddToScene("Table", false, go => go.GetComponent<KeptSearchLayout>().Unassign(),
                typeof(RectTransform), typeof(KeptSearchLayout)).GetComponent<KeptSearchLayout>();
            builder.ActivateScene();

            layout.Show(new LabeledAction("Frigg", () => { }), new LabeledAction("Troll", () => { }));

            var table = (Tacticsoft.TableView)PlayerStart.Get(layout, "_tableView");
            Assert.Equal(2, table.dataSource.GetNumberOfRowsForTableView(table));
        }

        /// <summary>A table that keeps its search when laid out anew.</summary>
        private class KeptSearchLayout : AbstractTableViewLayout<LabeledAction, TableViewListItem>
        {
            protected override bool ResetSearchOnSetLayout => false;

            public void Show(params LabeledAction[] rows) => SetLayout(rows);

            /// <summary>Leaves the search components empty, as a prefab without them does.</summary>
            public void Unassign()
            {
                foreach (var name in new[] { "_searchField", "_clearSearchButton" })
                {
                    typeof(AbstractTableViewLayout<LabeledAction, TableViewListItem>)
                        .GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, null);
                }
            }

            protected override float GetRowHeight(int index) => 20;
        }
    }
}
