using System;

namespace Dorvorio.Models.API.Permissions
{
    /// <summary>
    /// One permission grant on a content: who it is for (a user, organisation unit, role,
    /// tenant, or everyone) and what it allows.
    /// </summary>
    public class PermissionDto
    {
        /// <summary>The grant's id (used to delete it).</summary>
        public Guid id { get; set; }

        /// <summary>The content the grant is on.</summary>
        public Guid contentId { get; set; }

        /// <summary>Who the grant is for: 0 user, 1 organisation unit, 2 role, 3 tenant, 4 public.</summary>
        public int type { get; set; }

        /// <summary>The user, organisation unit or role id (by type).</summary>
        public long ownerId { get; set; }

        /// <summary>The tenant of the grant.</summary>
        public int tenantId { get; set; }

        /// <summary>Whether the grant allows changes.</summary>
        public bool canWrite { get; set; }

        /// <summary>Whether the grant allows managing the content and its permissions.</summary>
        public bool isAdmin { get; set; }
    }
}
