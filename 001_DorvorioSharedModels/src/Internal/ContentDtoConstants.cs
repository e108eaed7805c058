namespace Dorvorio.Shared.Models.Internal
{
    /// <summary>The content type of NPD wellbores.</summary>
    public static class NpdWellboreDto
    {
        public const string CONTENT_TYPE = "NpdWellbore";
    }

    /// <summary>The content type of NPD licences.</summary>
    public static class NpdLicenceDto
    {
        public const string CONTENT_TYPE = "NpdLicence";
    }

    /// <summary>The content type of prospects.</summary>
    public static class ProspectDto
    {
        public const string CONTENT_TYPE = "Prospect";
    }

    /// <summary>Wellbore metadata records: their content type and the por/perm record type.</summary>
    public static class WellboreDataDto
    {
        public const string CONTENT_TYPE = "WellboreData";
        public const string PorosityPermeability = "PorosityPermeability";
    }

    /// <summary>The content type of licence metadata records.</summary>
    public static class LicenceDataDto
    {
        public const string CONTENT_TYPE = "LicenceData";
    }

    /// <summary>The source name of JALLATOR data records.</summary>
    public static class JallatorDataDto
    {
        public const string SOURCE = "JALLATOR";
    }
}
