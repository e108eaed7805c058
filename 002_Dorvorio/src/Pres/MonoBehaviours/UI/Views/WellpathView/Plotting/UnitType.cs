/*
 * Units for plotted values; None is last, so default(UnitType) is Percentage.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public enum UnitType
    {
        Percentage,
        Ppm,
        Ratio,
        Gapi,
        Micron,
        Inch,
        Foot,
        SqrM,
        GSqrCm,
        Ohm,
        Md,
        None
    }
}
