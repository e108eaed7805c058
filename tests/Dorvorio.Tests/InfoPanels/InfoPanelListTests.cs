using System.Linq;
using Dorvorio.Player;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Tests.Api;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvorio.Tests.InfoPanels
{
    /// <summary>
    /// The attribute list of an info panel tab, filled the way the panel fills it from a view's list.
    /// </summary>
    public class InfoPanelListTests
    {
        [Fact]
        public void AValueWithABraceIsShownAsWrittenAndTheRowsAfterItAreFilled()
        {
            // The rows defer work to the next frame through the managers' input handler.
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }
            var list = Object.Instantiate((InfoPanelList)ProgramUi.Builder().Prefab(typeof(InfoPanelList)));

            list.Init(new[] { new InfoPanelList.ItemData("Remarks", "Plugged {temporary}"), new InfoPanelList.ItemData("Kind", "Jacket") });

            var shown = list.GetComponentsInChildren<InfoPanelListItem>(true)
                .Select(r => (((TMP_Text)PlayerStart.Get(r, "_label")).text, ((TMP_Text)PlayerStart.Get(r, "_content")).text));
            Assert.Equal(new[] { ("Remarks", "Plugged {temporary}"), ("Kind", "Jacket") }, shown);
        }
    }
}
