using System;
using Dorvorio.Core.Managers.AppManagers;
using AuditInfoModel = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo;

namespace Dorvorio.Core.AuditInfo
{
    /// <summary>
    /// Audit info for the signed-in user.
    /// </summary>
    public static class AuditInfoUtils
    {
        /// <summary>
        /// A new audit created now by the signed-in user (by e-mail).
        /// </summary>
        public static AuditInfoModel GetCurrent()
        {
            return new AuditInfoModel(CurrentUser(), DateTime.Now);
        }

        /// <summary>
        /// Marks the audit as changed now by the signed-in user; a null audit is left alone.
        /// </summary>
        public static void MarkModifiedByCurrentUser(AuditInfoModel auditInfo)
        {
            auditInfo?.MarkModified(CurrentUser());
        }

        private static string CurrentUser()
        {
            return SessionManager.Instance.GetCurrentUserEmail() ?? string.Empty;
        }
    }
}
