/*
 * Holds one lazily created, process-wide instance per data manager and hands it out through static
 * getters. Each getter checks its own static field and builds the concrete manager only on the
 * first call, so every later caller gets that same object and shares its state. The constructor is
 * private and every member is static, so the class is only ever used through these getters and
 * never instantiated. Nothing resets or replaces the cached fields, so a manager lives until the
 * process or app domain ends.
 */
using Dorvorio.Core.Managers.ContentManagers;
using System;
using Dorvorio.Core.NewsFeed;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Core.Managers.AppManagers;

namespace Dorvorio.Core.Managers
{
    [Serializable]
    public class DataManagerFactory
    {
        #region Exploration data

        /// <summary>
        /// Each field stays null until its getter first runs, then keeps the created instance for
        /// the rest of the process.
        /// </summary>
        private static IWellsManager _wellsManager;
        private static IWellpathManager _wellpathManager;
        private static IWellLogManager _wellLogManager;
        private static IDiscoveryManager _discoveryManager;
        private static IFieldManager _fieldManager;
        private static ILicenceManager _licenceManager;
        private static VelvotiaDataManager _jallatorDataManager;
        private static IProspectManager _prospectManager;
        private static ICompanyManager _companyManager;
        private static IApplicationManager _applicationManager;
        private static ISurfaceManager _surfaceManager;
        private static INewsFeedManager _newsFeedManager;
        private static IPortfolioManager _portfolioManager;
        private static ILicenseeManager _licenseeManager;

        /// <summary>
        /// Private so that code outside the class cannot create instances; all access goes through
        /// the static getters.
        /// </summary>
        private DataManagerFactory()
        {
        }

        public static IWellsManager GetWellsManager()
        {
            // The null-coalescing assignment builds the manager once, stores it and returns it; on
            // later calls the stored instance is returned directly.
            return _wellsManager ?? (_wellsManager = new WellManager());
        }

        public static IWellpathManager GetWellpathManager()
        {
            return _wellpathManager ?? (_wellpathManager = new WellpathManager());
        }

        public static IWellLogManager GetWellLogManager()
        {
            return _wellLogManager ?? (_wellLogManager = new WellLogManager());
        }

        public static IFieldManager GetFieldManager()
        {
            return _fieldManager ?? (_fieldManager = new FieldManager());
        }

        public static IDiscoveryManager GetDiscoveryManager()
        {
            return _discoveryManager ?? (_discoveryManager = new DiscoveryManager());
        }

        public static IProspectManager GetProspectManager()
        {
            return _prospectManager ?? (_prospectManager = new ProspectManager());
        }
        
        public static ISurfaceManager GetSurfaceManager()
        {
            return _surfaceManager ?? (_surfaceManager = new SurfaceManager());
        }

        public static ILicenceManager GetLicenceManager()
        {
            return _licenceManager ?? (_licenceManager = new LicenceManager());
        }

        /// <summary>
        /// Returns a VelvotiaDataManager despite the method and field names.
        /// </summary>
        public static VelvotiaDataManager GetJallatorLicenceManager()
        {
            // Unlike the other getters, this returns the concrete type rather than an interface,
            // so callers depend on that class directly.
            return _jallatorDataManager ?? (_jallatorDataManager = new VelvotiaDataManager());
        }

        public static ICompanyManager GetCompanyManager()
        {
            return _companyManager ?? (_companyManager = new CompanyManager());
        }

        public static IApplicationManager GetApplicationManager()
        {
            // The fully qualified global:: name pins this to the ApplicationManager in the
            // AppManagers namespace, so no other type with the same simple name can be picked
            // instead.
            return _applicationManager ?? (_applicationManager = new global::Dorvorio.Core.Managers.AppManagers.ApplicationManager());
        }

        public static INewsFeedManager GetNewsFeedManager()
        {
            return _newsFeedManager ?? (_newsFeedManager = new NewsFeedManager());
        }
        
        public static IPortfolioManager GetPortfolioManager()
        {
            return _portfolioManager ?? (_portfolioManager = new PortfolioManager());
        }

        public static ILicenseeManager GetLicenseeManager()
        {
            return _licenseeManager ?? (_licenseeManager = new LicenseeManager());
        }

        #endregion
    }
}
