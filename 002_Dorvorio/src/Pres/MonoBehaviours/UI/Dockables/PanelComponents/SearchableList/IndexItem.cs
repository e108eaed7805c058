/*
 * Pairs a labelled option with its index, as row data for a searchable dropdown.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents.SearchableList
{
  using Core.Utils;

  public class IndexItem
  {
    public readonly ILabelPair Option;
    public readonly int Index;

    public IndexItem(ILabelPair option, int index)
    {
      Option = option;
      Index = index;
    }
  }
}
