/*
 * Declares two contracts. The first is an application area: a licence with a multipolygon outline
 * that also carries application details, participants and a work program. The second is a loader
 * that builds one application area from text or from raw stored text.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.NOD.Applications;

public interface IApplicationArea : ILicence, IMultiPolygonObject
{
    string[] Blocks { get; set; }
    string Region { get; set; }
    int ApplicationYear { get; set; }
    String Stratigraphic { get; set; }
    String StratigraphicDelimitation { get; set; }
    string ApplicationId { get; set; }
    int ApplicationNo { get; set; }
    string LicenseReferenceForAdditionalAcreage { get; set; }
    string ApplicationDeliveredBy { get; set; }
    string FeePaidBy { get; set; }
    DateTime ExpectedDateGranted { get; set; }
    DateTime ExpectedDateValidTo { get; set; }
    string Comments { get; set; }

    List<Participant> Participants { get; }
    WorkProgram WorkProgram { get; }

    void AppendComment(string comment);
    /// <summary>
    /// Each participant takes a company, its operator or partner role, and a preferred share with
    /// lower and upper bounds.
    /// </summary>
    void AddParticipant(string companyName, string operatorPartner, double sharePreferred, double shareLower, double shareUpper);

    // helper methods
    List<GenericLicensee> GetParticipantsAsLicensees();
}

/// <summary>
/// Loader contract in which both methods take one string and return one application area.
/// </summary>
public interface IApplicationAreaIo
{
    IApplicationArea LoadFromText(string source);
    IApplicationArea LoadFromRawDataCosmos(string text);
}
