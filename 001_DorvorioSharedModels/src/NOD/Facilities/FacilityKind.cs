namespace Dorvorio.Shared.Models.NOD.Facilities;

/// <summary>
/// A flat list of structure types. The values are implicit, so only append new members.
/// </summary>
public enum FacilityKind
{
    ConcreteStructure,
    Condeep3Shafts,
    Condeep4Shafts,
    CondeepMonoshaft,
    Doris,
    Fpso,
    Fsu,
    Jacket4Legs,
    Jacket6Legs,
    Jacket8Legs,
    Jacket12Legs,
    JacketTripod,
    Jackup3Legs,
    Jackup4Legs,
    Landfall,
    LoadingSystem,
    Monotower,
    MopuStor,
    MultiWellTemplate,
    OffshoreWindTurbine,
    OnshoreFacility,
    SemisubConcrete,
    SemisubSteel,
    SingleWellTemplate,
    Spar,
    SubseaStructure,
    TlpConcrete,
    TlpSteel,
    Transformer,
    Vessel,
    WindTurbine,

    /// <summary>
    /// Kinds of the power data (upper case, with underscored variants) the icons are chosen for;
    /// appended so no stored value changes.
    /// </summary>
    FPSO_,
    SUBSEA,
    SUBSEA_,
    GENERATION,
    GENERATION_,
    GRID,
    GRID_,
    WIND,
    WIND_,
}
