using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel described by stored tab definitions (from the content's view model file):
    /// its name, data type and tabs, in order.
    /// </summary>
    public class GenericInfoPanelViewModel
    {
        public string Name { get; }
        public DataType DataType { get; }
        public IInfoPanelTab[] Tabs { get; }

        public GenericInfoPanelViewModel(string name, DataType dataType, IInfoPanelTab[] tabs)
        {
            Name = name;
            DataType = dataType;
            Tabs = tabs ?? new IInfoPanelTab[0];
        }
    }
}
