/*
 * Axis scaling modes; RelativeFit is first and the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public enum AxisScaleType
    {
        RelativeFit,
        LogMaxValue,
        FullScale,
        Custom,
    }
}
