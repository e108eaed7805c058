namespace Dorvorio.Models.API.Auth
{
    /// <summary>
    /// The API envelope listing a tenant's external sign-in providers.
    /// </summary>
    public class GetExternalAuthProvidersResponseModel
    {
        public AuthProvider[] result { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }

        /// <summary>
        /// One external sign-in provider.
        /// </summary>
        public class AuthProvider
        {
            /// <summary>The provider name sent back with ExternalAuthenticate.</summary>
            public string Name { get; set; }

            /// <summary>The client (application) id at the provider.</summary>
            public string ClientId { get; set; }

            /// <summary>Provider settings.</summary>
            public AdditionalParameters AdditionalParams { get; set; }
        }

        /// <summary>
        /// Provider settings.
        /// </summary>
        public class AdditionalParameters
        {
            /// <summary>The authority URL.</summary>
            public string Authority { get; set; }
        }
    }
}
