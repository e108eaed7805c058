namespace Dorvorio.Models.API.Auth
{
    /// <summary>
    /// The API envelope of the tenant lookup for an e-mail address.
    /// </summary>
    public class GetUserTenantResponseModel
    {
        public TenantIdNameModel[] result { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
    }
}
