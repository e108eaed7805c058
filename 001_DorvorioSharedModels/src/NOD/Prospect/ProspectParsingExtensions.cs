namespace Dorvorio.Shared.Models.NOD.Prospect
{
    /// <summary>
    /// The prospect value parsers of <see cref="NpdProspectIoJsonNet"/> called on a text.
    /// </summary>
    public static class ProspectParsingExtensions
    {
        /// <summary>
        /// See <see cref="NpdProspectIoJsonNet.ParseProspectType"/>.
        /// </summary>
        public static ProspectType ParseProspectType(this string text) => NpdProspectIoJsonNet.ParseProspectType(text);

        /// <summary>
        /// See <see cref="NpdProspectIoJsonNet.ParseHcCase"/>.
        /// </summary>
        public static HydrocarbonCase ParseHcCase(this string text) => NpdProspectIoJsonNet.ParseHcCase(text);

        /// <summary>
        /// See <see cref="NpdProspectIoJsonNet.ParseSeismicDb"/>.
        /// </summary>
        public static SeismicDatabase ParseSeismicDb(this string text) => NpdProspectIoJsonNet.ParseSeismicDb(text);
    }
}
