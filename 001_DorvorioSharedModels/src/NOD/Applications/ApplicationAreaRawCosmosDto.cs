/*
 * Flat stored form of an application area, read by ApplicationAreaIoJsonNet.LoadFromRawDataCosmos.
 * Dates, country code and content id stay strings here and are converted only by that loader. The
 * constructor turns null strings into empty ones and a null Participants or WorkProgram into an
 * empty instance. Blocks, ReferenceContentId, Geometry and DataProvider are kept exactly as passed
 * and may be null.
 */
using System;
using GeoJSON.Net.Geometry;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Internal.DataManagement;



namespace Dorvorio.Shared.Models.NOD.Applications
{
    public class ApplicationAreaRawCosmosDto
    {
        public string Name { get; set; }
        public int ObjectId { get; set; }
        /// <summary>
        /// Not a constructor parameter, so it is only filled through its setter.
        /// </summary>
        public LicenceType LicenceType { get; set; }
        public string[] Blocks { get; set; }
        public string Operator { get; set; }
        public int ApplicationYear { get; set; }
        public string ApplicationId { get; set; }
        public int ApplicationNo { get; set; }
        public string Region { get; set; }
        public string Stratigraphic { get; set; }
        public string StratigraphicDelimitation { get; set; }
        public string LicenseReferenceForAdditionalAcreage { get; set; }
        public string ApplicationDeliveredBy { get; set; }
        public string FeePaidBy { get; set; }
        public string Comments { get; set; }
        public string ExpectedDateGranted { get; set; }
        public string ExpectedDateValidTo { get; set; }
        public Participant[] Participants { get; set; }
        public WorkProgram WorkProgram { get; set; }

        /// <summary>
        /// Private, so it is filled only from the constructor argument and is left out when
        /// Newtonsoft.Json serializes this DTO with default settings.
        /// </summary>
        private DataProviderDto DataProvider { get; set; }
        
        public string CountryCode { get; set; }
        
        /// <summary>
        /// Not defaulted, so a record without it arrives as null and the loader's Guid.Parse
        /// throws.
        /// </summary>
        public string ReferenceContentId { get; set; }
        
        public MultiPolygon Geometry { get; set; }

        public ApplicationAreaRawCosmosDto(string name, int objectId, string[] blocks, string @operator, 
            int applicationYear, string applicationId, int applicationNo, string region, string stratigraphic,
            string stratigraphicDelimitation, string licenseReferenceForAdditionalAcreage, string applicationDeliveredBy,
            string feePaidBy, string expectedDateGranted, string expectedDateValidTo, string comments,
            Participant[] participants, WorkProgram workProgram, DataProviderDto dataProvider, 
            string countryCode, string referenceContentId, MultiPolygon geometry)
        {
            Name = name ?? "";
            ObjectId = objectId;
            Blocks = blocks;
            Operator = @operator ?? "";
            ApplicationYear = applicationYear;
            ApplicationNo = applicationNo;
            ApplicationId = applicationId ?? "";
            Region = region ?? "";
            Stratigraphic = stratigraphic ?? "";
            StratigraphicDelimitation = stratigraphicDelimitation ?? "";
            LicenseReferenceForAdditionalAcreage = licenseReferenceForAdditionalAcreage ?? "";
            ApplicationDeliveredBy = applicationDeliveredBy ?? "";
            FeePaidBy = feePaidBy ?? "";
            ExpectedDateGranted = expectedDateGranted ?? "";
            ExpectedDateValidTo = expectedDateValidTo ?? "";
            Comments = comments ?? "";
            DataProvider = dataProvider;
            CountryCode = countryCode ?? "";
            ReferenceContentId = referenceContentId;
            Geometry = geometry;
            // These defaults mean callers see an empty array and an empty work program rather than
            // null.
            Participants = participants ?? Array.Empty<Participant>();
            WorkProgram = workProgram ?? new WorkProgram();
        }
    }
}
