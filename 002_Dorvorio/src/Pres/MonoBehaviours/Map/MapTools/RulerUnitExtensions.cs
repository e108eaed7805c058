namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    /// <summary>
    /// Unit conversion of ruler distances in the extension form; the work is done by
    /// RulerExtensions.ConvertTo, which other files call by its simple name.
    /// </summary>
    public static class RulerUnitExtensions
    {
        /// <summary>
        /// The kilometre value in the given unit (see RulerExtensions.ConvertTo).
        /// </summary>
        public static double ConvertTo(this double kmValue, RulerExtensions.Units unit)
        {
            return RulerExtensions.ConvertTo(kmValue, unit);
        }
    }
}
