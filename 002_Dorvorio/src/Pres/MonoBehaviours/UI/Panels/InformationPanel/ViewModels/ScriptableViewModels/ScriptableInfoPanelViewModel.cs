using System.Collections.Generic;
using System.Linq;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels
{
    /// <summary>
    /// Asset describing an info panel (for a custom pin): its tabs, one list per tab kind, shown
    /// in the order TextListAndImage, TextList, ImageOnly, PieGraph, BarGraph, TaskList.
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Custom/InfoPanelViewModel")]
    public class ScriptableInfoPanelViewModel : ScriptableObject
    {
        /// <summary>The data type the panel is shown as; a custom pin is usually none (NotSet).</summary>
        public DataType DataType = DataType.NotSet;

        public List<ScriptableTextListAndImageTab> TextListAndImageTabs = new List<ScriptableTextListAndImageTab>();
        public List<ScriptableTextListTab> TextListTabs = new List<ScriptableTextListTab>();
        public List<ScriptableImageOnlyTab> ImageOnlyTabs = new List<ScriptableImageOnlyTab>();
        public List<ScriptablePieGraphTab> PieGraphTabs = new List<ScriptablePieGraphTab>();
        public List<ScriptableBarGraphTab> BarGraphTabs = new List<ScriptableBarGraphTab>();
        public List<ScriptableTaskGraphTab> TaskGraphTabs = new List<ScriptableTaskGraphTab>();

        /// <summary>All configured tabs, in display order.</summary>
        public IInfoPanelTab[] GetTabs()
        {
            return new IEnumerable<IInfoPanelTab>[]
                {
                    TextListAndImageTabs, TextListTabs, ImageOnlyTabs, PieGraphTabs, BarGraphTabs, TaskGraphTabs
                }
                .Where(list => list != null)
                .SelectMany(list => list)
                .Where(tab => tab != null)
                .ToArray();
        }
    }
}
