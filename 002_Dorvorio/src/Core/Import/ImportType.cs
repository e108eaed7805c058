namespace Dorvorio.Core.Import
{
    /// <summary>
    /// How the features of an import are brought in.
    /// </summary>
    public enum ImportType
    {
        None,
        /// <summary>
        /// From files the user picks.
        /// </summary>
        File,
        /// <summary>
        /// From map features handed to the import.
        /// </summary>
        GenericFeature,
        /// <summary>
        /// From a link that opened the application.
        /// </summary>
        DeepLink
    }
}
