/*
 * Request naming a content id to open for public access; the public field is what gets serialized.
 */
using System;

namespace Dorvorio.Shared.Models.API.ContentPermissions
{
    public class CreatePublicContentPermission
    {
        public Guid contentId;

        public CreatePublicContentPermission(Guid contentId)
        {
            this.contentId = contentId;
        }
    }
}
