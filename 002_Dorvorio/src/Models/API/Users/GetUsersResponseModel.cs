namespace Dorvorio.Models.API.Users
{
    /// <summary>
    /// The API envelope of the users call.
    /// </summary>
    public class GetUsersResponseModel
    {
        public UsersPage result { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }

        /// <summary>
        /// One page of users.
        /// </summary>
        public class UsersPage
        {
            public int totalCount { get; set; }
            public User[] items { get; set; }
        }
    }
}
