using UnityEngine;

namespace Dorvorio.Startup {
    /// <summary>
    /// Common constant values used throughout the application.
    /// </summary>
    public static class DorvorioConstants {
        /// <summary>
        /// The base URL of the Dorvorio prod web application.
        /// </summary>
        public static string ProdBaseUrl = "https://webapp.example/";

        /// <summary>
        /// The base URL of the Dorvorio UAT web application.
        /// </summary>
        public static string BetaBaseUrl = "https://uat.webapp.example/";

        /// <summary>
        /// The base URL of the Dorvorio Dev web application.
        /// </summary>
        public static string DevBaseUrl = "https://dev.webapp.example/";

        /// <summary>
        /// The URL of the Dorvorio website.
        /// </summary>
        public static string DorvorioCommercialWebsiteUrl = "https://www.company.example/";

        /// <summary>
        /// The URL of the Dorvorio Admin Panel.
        /// </summary>
        public static string DorvorioDevAdminPanelUrl = "https://admin-dev.example/app/admin/";

        /// <summary>
		/// The URL of the Dorvorio Dev WebApp.
        /// </summary>
        public static string DorvorioDevWebAppUrl = "https://webapp-dev.example/";

        /// <summary>
        /// The URL of the Dorvorio Customer Center (Atlassian JIRA ServiceDesk customer portal).
        /// </summary>
        public static string DorvorioCustomerCenterUrl = "https://support.example/servicedesk/customer/portal/1";

        /// <summary>
        /// The URL of the Dorvorio documentation (Atlassian Confluence).
        /// </summary>
        public static string DorvorioDocumentationUrl = "https://support.example/l/cp/nX79oBUv";

        /// <summary>
        /// The URL to display information about Dorvorio and how to install the needed DotNet Version on Windows machines.
        /// </summary>
        public static string DorvorioDotNetVersionHowToPage = "https://support.example/l/cp/NKVZn6cR";

        /// <summary>
        /// The URL to the Dorvorio privacy policy.
        /// </summary>
        public static string DorvorioPrivacyPolicy = "https://www.company.example/privacy-policy";

        /// <summary>
        /// The URL to the Dorvorio terms of service.
        /// </summary>
        public static string DorvorioTermsOfService = "https://www.company.example/terms-of-service";

    }
}
