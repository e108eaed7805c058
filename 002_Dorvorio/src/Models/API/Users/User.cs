namespace Dorvorio.Models.API.Users
{
    /// <summary>
    /// A user of the tenant, as listed by the users call.
    /// </summary>
    public class User
    {
        public int id { get; set; }
        public string name { get; set; }
        public string surname { get; set; }
        public string userName { get; set; }
        public string emailAddress { get; set; }
        public string phoneNumber { get; set; }
        public string profilePictureId { get; set; }
        public bool isActive { get; set; }
    }
}
