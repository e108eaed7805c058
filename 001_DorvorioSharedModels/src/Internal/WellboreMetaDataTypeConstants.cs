namespace Dorvorio.Shared.Models.Internal
{
    /// <summary>
    /// A class for supported Wellbore metadata types used by Cage for its presenting objects.- These names must match metadataType used in XML file
    /// The MetadataType names must be identical to the file names for the Dorvorio builder metadata xml files.
    /// </summary>
    public static class WellboreMetaDataTypeConstants
    {
        /// <summary>
        /// Values are compared as exact strings, spaces and case included, so "Core Photos" and
        /// "Cuttings RGB" must keep their spacing.
        /// </summary>
        public static string Shows = "Shows";
        public static string Paleobathymetry = "Paleobathymetry";

        public static string Modifier = "Modifier";

        public static string Cements = "Cements";
        public static string Cores = "Cores";
        public static string CorePhotos = "Core Photos";
        public static string Casing = "Casing";

        /// <summary>
        /// The constant name differs from its value; lookups match on "Stratigraphy", not
        /// "Welltops".
        /// </summary>
        public static string Welltops = "Stratigraphy";

        public static string CuttingsRgb = "Cuttings RGB";

        public static string CasingAndBitSize = "Casing And Bit Size";

        public static string Chronostratigraphy = "Chronostratigraphy";
        public static string Lithostratigraphy = "Lithostratigraphy";
        public static string Sequencestratigraphy = "Sequencestratigraphy";

        public static string Lithology = "Lithology";
        public static string Facies = "Facies";
        public static string Environments = "Environments";
        /// <summary>
        /// The value spells out "PorosityPermeability", so matching on the short member name would
        /// fail.
        /// </summary>
        public static string PoroPerm = "PorosityPermeability";

        public static string WellFailure = "WellboreFailure";
    }
}
