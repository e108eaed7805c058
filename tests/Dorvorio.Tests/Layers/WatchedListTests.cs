using Dorvorio.Pres.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Xunit;

namespace Dorvorio.Tests.Layers
{
    /// <summary>
    /// Lists that the program refreshes by replacing their items (the selection, a data type's
    /// objects in the well view's list) tell their watchers.
    /// </summary>
    public class WatchedListTests
    {
        [Fact]
        public void ADataTypesListTellsItsWatchersWhenRefreshed()
        {
            var content = new DataTypeContent(DataType.Wellbore);
            var list = content.GetWatchableList();
            var refreshed = 0;
            list.OnValueChanged += () => refreshed++;

            content.GetWatchableList();

            Assert.Equal(1, refreshed);
        }
    }
}
