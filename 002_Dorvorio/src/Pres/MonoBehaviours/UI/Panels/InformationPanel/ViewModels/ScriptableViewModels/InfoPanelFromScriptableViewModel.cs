using Dorvorio.Shared.Models.Internal.DataManagement;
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

        /// <summary>The panel's title: the asset's name (empty without an asset).</summary>
        public string Name { get; }

        /// <summary>The data type the panel is shown as, set on the asset (NotSet without one).</summary>
        public DataType DataType { get; }

        public InfoPanelFromScriptableViewModel(ScriptableInfoPanelViewModel viewModel)
        {
            Tabs = viewModel != null ? viewModel.GetTabs() : new IInfoPanelTab[0];
            Name = viewModel != null ? viewModel.name : string.Empty;
            DataType = viewModel != null ? viewModel.DataType : DataType.NotSet;
        }
    }
}
