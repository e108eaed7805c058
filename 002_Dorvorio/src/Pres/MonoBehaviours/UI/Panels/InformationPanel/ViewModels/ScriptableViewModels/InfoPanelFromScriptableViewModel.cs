using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels
{
    /// <summary>
    /// The info panel of a custom pin, read from its ScriptableInfoPanelViewModel asset. A pin
    /// without an asset has no tabs.
    /// </summary>
    public class InfoPanelFromScriptableViewModel
    {
        /// <summary>The tabs, in display order.</summary>
        public IInfoPanelTab[] Tabs { get; }

        public InfoPanelFromScriptableViewModel(ScriptableInfoPanelViewModel viewModel)
        {
            Tabs = viewModel != null ? viewModel.GetTabs() : new IInfoPanelTab[0];
        }
    }
}
