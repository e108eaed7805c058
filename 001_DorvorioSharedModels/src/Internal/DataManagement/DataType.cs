namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    /// <summary>
    /// Enumeration of all data types.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// NotSet is first, so it is the default. Every member takes its integer value from its
        /// position.
        /// </summary>
        NotSet,
        StructuralElement,
        FaultsBoundary,
        PlayOutline,
        Prospect,
        Surface,

        // new asset types
        Licence,
        Field,
        Discovery,
        Facility,
        Wellbore,
        Pipeline,
        Company,
        PaleoGeography,

        // new auxiliary Resources
        Application,
        Block,
        Quadrant,
        SubArea,

        // continue asset types
        ApaArea,
        PowerLine,
        ConcessionArea,
        StudyArea,
        SurveyLine,
        SurveyArea,

        /// <summary>
        /// These three follow the group above and have no explicit values, so moving any earlier
        /// member changes their integers.
        /// </summary>
        DeepSeaMineral,
        Baa,
        Coral,

        /// <summary>
        /// An unknown or missing data type, as read from text that names no member.
        /// </summary>
        None,

        /// <summary>
        /// Import data types the import loader names and refuses; added last so no stored integer
        /// changes.
        /// </summary>
        DrillingEvent,
        DrillingEvent2016,
        Seismic3D
    }
}
