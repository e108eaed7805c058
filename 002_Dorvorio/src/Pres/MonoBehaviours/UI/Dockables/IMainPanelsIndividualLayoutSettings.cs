/*
 * Holds one IndividualLayoutSetting for each of eight main panels: layers, inspector, filters,
 * presentation, strat filter, zone attribute, attribute table and tags, each gettable and
 * settable.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public interface IMainPanelsIndividualLayoutSettings
    {
        IndividualLayoutSetting Layers { get; set; }
        IndividualLayoutSetting Inspector { get; set; }
        IndividualLayoutSetting Filters { get; set; }
        IndividualLayoutSetting Presentation { get; set; }
        IndividualLayoutSetting StratFilter { get; set; }
        IndividualLayoutSetting ZoneAttribute { get; set; }
        IndividualLayoutSetting AttributeTable { get; set; }
        IndividualLayoutSetting Tags { get; set; }
    }
}
