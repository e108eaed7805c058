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

        /// <summary>
        /// Another name for NotSet: an unknown or missing data type, as read from text that names no member.
        /// </summary>
        None = NotSet,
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
        /// Import data types the import loader names and refuses; added last so no stored integer
        /// changes.
        /// </summary>
        DrillingEvent,
        DrillingEvent2016,
        Seismic3D,

        /// <summary>
        /// Data types the program names beyond the ones above (filters, generic and document
        /// objects, renewables, ownership and contract kinds, production profiles, attachments,
        /// sketches and images); added last so no stored integer changes.
        /// </summary>
        Spatial,
        Point,
        Feature,
        MapObject,
        Document,
        ProductionProfile,
        Behindpoint,
        RFTData,
        AppraisalWells,
        ProspectCandidate,
        LeadCandidate,
        WellPad,
        WindFarm,
        SolarFarm,
        BessProject,
        Contract,
        Jurisdiction,
        OilGasContract,
        ExecutedContract,
        ConcludedContract,
        PipelineContract,
        Lease,
        Unitization,
        OilTransportation,
        ProcessingFacility,
        GasTransportation,
        Tracking,
        VectorMap,
        Images,
        SKETCH,
        FileData,
        WellViewSurfaces,
        Expenditures2024,
        Expenditures2025,
        Workflow,
        Project,
        PhotoBased
    }
}
