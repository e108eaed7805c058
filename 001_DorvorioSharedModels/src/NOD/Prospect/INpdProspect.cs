/*
 * Declares three contracts. The first is a prospect with a multipolygon outline and content
 * identity, covering location, classification, resources, reservoir, probability, parameters,
 * risk, licence and infrastructure links, P10 and P90 outlines, and three case slots. The second
 * is a loader that reads one prospect or many from a file, text or raw stored text. The third
 * cleans a cluttered number string.
 */
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.NOD.Prospect;

public interface INpdProspect : IMultiPolygonObject, IContentModel
{
    int ObjectId { get; }
    string Name { get; }
    string Block { get; set; }
    Country CountryCode { get; set; }
    ProspectType ProspectType { get; }
    HydrocarbonCase Case { get; }
    string ReportedByCompany { get; set; }
    string ReferenceDocument { get; set; }
    int AssessmentYear { get; set; }
    int CaseNumber { get; set; }
    string StructuralElement { get; set; }
    string TypeOfTrap { get; set; }
    double WaterDepthMeterMsl { get; set; }
    SeismicDatabase SeismicDatabase { get; set; }

    Resources InPlaceResources { get; set; }
    Resources RecoverableResources { get; set; }
    ReservoirInfo Reservoir { get; set; }
    Probability Probability { get; set; }
    ProspectParameters Parameters { get; set; }

    double TemperatureTopRes { get; set; }
    double PressureTopRes { get; set; }
    string CutoffCriteria1 { get; set; }
    string CutoffCriteria2 { get; set; }
    string CutoffCriteria3 { get; set; }

    /// <summary>
    /// Comments has no setter, so in this contract text is added only through AppendComment.
    /// </summary>
    string Comments { get; }
    void AppendComment(string comment);

    string Source { get; set; }
    string Evaluation { get; set; }
    string Result { get; set; }
    string MainRisk { get; set; }
    string Play { get; set; }
    string BelongsToLicence { get; set; }
    /// <summary>
    /// The licence and the nearest infrastructure are linked through ContentIdentifier, while
    /// BelongsToLicence holds the licence as a plain string.
    /// </summary>
    ContentIdentifier LicenceRef { get; set; }
    ContentIdentifier NearestRelevantInfrastructure { get; set; }
    double NearestRelevantInfraKm { get; set; }
    int GeoxId { get; set; }
    string RepId { get; set; }

    MultiPolygon P10Polygon { get; set; }
    MultiPolygon P90Polygon { get; set; }

    /// <summary>
    /// There are three fixed case slots; AddCase and RemoveCase take the slot number, and
    /// NumberOfCases is read-only.
    /// </summary>
    Case Case1 { get; }
    Case Case2 { get; }
    Case Case3 { get; }
    int NumberOfCases { get; }
    void AddCase(Case prospectCase, int caseNumber);
    void RemoveCase(int caseNumber);
}

public interface INpdProspectIo
{
    IList<INpdProspect> LoadAll(string source);
    INpdProspect LoadFromFile(string source);
    INpdProspect LoadFromText(string text);
    INpdProspect LoadFromRawDataCosmos(string text);
}

/// <summary>
/// The result is still a string, so callers parse it into a number themselves.
/// </summary>
public interface IStringNumberCleaner
{
    string CleanString(string clutteredStringNumber);
}
