namespace Dorvorio.Models.API.Auth
{
    /// <summary>
    /// The signed-in user's profile, as the API returns it after login.
    /// </summary>
    public class CurrentUserInfo
    {
        /// <summary>The user's id.</summary>
        public int UserId { get; set; }

        /// <summary>The first name.</summary>
        public string Name { get; set; }

        /// <summary>The surname.</summary>
        public string Surname { get; set; }

        /// <summary>The account name.</summary>
        public string UserName { get; set; }

        /// <summary>The e-mail address.</summary>
        public string EmailAddress { get; set; }

        /// <summary>The phone number.</summary>
        public string PhoneNumber { get; set; }

        /// <summary>The time zone.</summary>
        public string Timezone { get; set; }
    }
}
