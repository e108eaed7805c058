using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Shared.Models.Generic.DataSource;

namespace Dorvorio.Core.AuditInfo
{
    /// <summary>
    /// The data provider for data the signed-in user creates: the user's tenant.
    /// </summary>
    public static class DataProviderUtils
    {
        /// <summary>
        /// A provider named after the signed-in user's tenant, with a new id and no links (as
        /// the ownership editor makes one).
        /// </summary>
        public static DataProvider GetCurrent()
        {
            return new DataProvider(Guid.NewGuid(), SessionManager.Instance.CurrentUserTenantName, "", "", "");
        }
    }
}
