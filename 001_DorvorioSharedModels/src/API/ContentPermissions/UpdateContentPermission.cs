/*
 * Request pairing a content id with the id of the permission being updated.
 */
using System;

namespace Dorvorio.Shared.Models.API.ContentPermissions
{
    public class UpdateContentPermission
    {
        public Guid ContentId;
        public Guid Id;

        public UpdateContentPermission(Guid contentId, Guid id)
        {
            ContentId = contentId;
            Id = id;
        }
    }
}
