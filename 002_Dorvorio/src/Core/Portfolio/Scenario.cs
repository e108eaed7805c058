using System;
using Dorvorio.Core.PermissionHandling;

namespace Dorvorio.Core.Portfolio
{
    using AuditInfo = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo;

    /// <summary>
    /// A saved portfolio view: its name, description and view settings, with who made it and its
    /// permissions.
    /// </summary>
    public class Scenario : IPermissionObject
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public Guid ContentId { get; }
        public AuditInfo AuditInfo { get; }
        public PortfolioViewSettings Settings { get; }

        /// <summary>
        /// True while a delete request for the scenario is running.
        /// </summary>
        public bool IsDeleting { get; private set; }

        public PermissionLoader PermissionLoader { get; }

        /// <summary>
        /// Raised after the name, the description or the deleting state changes.
        /// </summary>
        public event Action OnEdited;

        public Scenario(string name, string description, Guid contentId, AuditInfo auditInfo,
            PortfolioViewSettings settings)
        {
            Name = name;
            Description = description;
            ContentId = contentId;
            AuditInfo = auditInfo ?? AuditInfo.Empty;
            Settings = settings;
            PermissionLoader = new PermissionLoader(contentId, name);
        }

        public void MarkIsDeleting(bool isDeleting)
        {
            IsDeleting = isDeleting;
            OnEdited?.Invoke();
        }

        /// <summary>
        /// Renames the scenario and records the time of the change in the audit info.
        /// </summary>
        public void UpdateName(string newName)
        {
            Name = newName;
            AuditInfo.MarkModified();
            OnEdited?.Invoke();
        }

        /// <summary>
        /// Replaces the description and records the time of the change in the audit info.
        /// </summary>
        public void UpdateDescription(string newDescription)
        {
            Description = newDescription;
            AuditInfo.MarkModified();
            OnEdited?.Invoke();
        }
    }
}
