/*
 * Turns the tabs of an InfoPanelFromScriptableViewModel into tab views, building each Generic view
 * model directly from the fields of the scriptable tab. Each tab is matched by TabType and cast to
 * its concrete scriptable class, and the result array keeps the input order.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic.Scriptable
{
    public class ScriptableInfoPanelView
    {
        /// <summary>
        /// Gives one result per input tab at the same index. A tab type with no branch in
        /// CreateTabViewFromViewModel leaves null at its index.
        /// </summary>
        public static ITabView[] MakeTabs(InfoPanelFromScriptableViewModel fromScriptableViewModel)
        {
            var tabs = new ITabView[fromScriptableViewModel.Tabs.Length];

            for (var i = 0; i < fromScriptableViewModel.Tabs.Length; i++)
            {
                var newTab = CreateTabViewFromViewModel(fromScriptableViewModel.Tabs[i]);

                tabs[i] = newTab;
            }

            return tabs;
        }

        private static ITabView CreateTabViewFromViewModel(IInfoPanelTab tab)
        {
            // Each branch uses a direct cast, so a tab whose TabType does not match its actual
            // class throws InvalidCastException instead of giving null.
            if (tab.TabType.Equals(InfoPanelTabType.TextListAndImage))
            {
                var textListTab = (ScriptableTextListAndImageTab)tab;
                return new GenericGeneralInfoTabView(new GenericTextListAndImageTabViewModel(tab.Name, textListTab.Content, textListTab.ImageUrl));
            }

            if (tab.TabType.Equals(InfoPanelTabType.TextList))
            {
                var textListTab = (ScriptableTextListTab)tab;
                // Text-only lists share the list-and-image view and pass an empty image URL.
                return new GenericGeneralInfoTabView(new GenericTextListAndImageTabViewModel(tab.Name, textListTab.Content, string.Empty));
            }

            if (tab.TabType.Equals(InfoPanelTabType.ImageOnly))
            {
                var imageOnlyTab = (ScriptableImageOnlyTab)tab;
                return new GenericImageOnlyTabView(new GenericImageOnlyTabViewModel(tab.Name, imageOnlyTab.Url));
            }
            if (tab.TabType.Equals(InfoPanelTabType.PieGraph))
            {
                var pieGraphTab = (ScriptablePieGraphTab)tab;
                return new GenericPieGraphTabView(new GenericPieChartTabViewModel(tab.Name, pieGraphTab.Type,
                    pieGraphTab.Items.Select(x => new PieGraphModel.PieItem(x)).ToArray()));
            }

            if (tab.TabType.Equals(InfoPanelTabType.BarGraph))
            {
                var barTab = (ScriptableBarGraphTab)tab;
                return new GenericBarGraphTabView(new GenericBarGraphTabViewModel(tab.Name, barTab.Type, barTab.Graphs,barTab.Settings, barTab.Align, barTab.Coloring, barTab.Labeling));
            }


            if (tab.TabType.Equals(InfoPanelTabType.TaskList))
            {
                var taskTab = (ScriptableTaskGraphTab)tab;
                return new GenericTaskListTabView(new GenericTaskListViewModel(tab.Name, taskTab.Legends, taskTab.Tasks));
            }
           

            // Reached for Description, ImageGallery and any other tab type without a branch above.
            return null;
        }
    }
}
