using UnityEngine;

namespace Dorvorio.Startup {

    /// <summary>
    /// All login credentials for this application.
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Startup/LoginCredentials")]
    public class LoginCredentials : ScriptableObject {

        /// <summary>
        /// The email address.
        /// </summary>
        [SerializeField]
        private string _email;

        /// <summary>
        /// The password.
        /// </summary>
        [SerializeField]
        private string _password;

        /// <summary>
        /// Gets the email for this instance.
        /// </summary>
        public string Email => _email;

        /// <summary>
        /// Gets the password for this instance.
        /// </summary>
        public string Password => _password;
    }
}
