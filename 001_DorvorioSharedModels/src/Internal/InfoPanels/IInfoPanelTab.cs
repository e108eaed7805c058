/*
 * Contract for an info panel tab: a display name and the layout kind it uses.
 */
namespace Dorvorio.Shared.Models.Internal.InfoPanels;

public interface IInfoPanelTab
{
    string Name { get; }
    InfoPanelTabType TabType { get; }
}
