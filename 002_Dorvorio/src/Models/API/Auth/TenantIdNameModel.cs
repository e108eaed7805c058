namespace Dorvorio.Models.API.Auth
{
    /// <summary>
    /// A tenant a user belongs to, as listed by the tenant lookup for an e-mail address.
    /// </summary>
    public class TenantIdNameModel
    {
        /// <summary>The tenant id.</summary>
        public int id { get; set; }

        /// <summary>The tenancy name used at login.</summary>
        public string tenancyName { get; set; }

        /// <summary>The tenancy code.</summary>
        public string tenancyCode { get; set; }

        /// <summary>The display name.</summary>
        public string name { get; set; }

        /// <summary>Whether the tenant is active.</summary>
        public bool isActive { get; set; }
    }
}
