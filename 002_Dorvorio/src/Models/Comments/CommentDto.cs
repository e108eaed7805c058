/*
 * Transfer shape of a comment on a map object, tagged with the fixed content type "Comment". Its
 * three constructors build it from loose fields with domain audit info, from JSON whose audit info
 * is already a DTO, or from a domain Comment. The first and last wrap the audit info in a new
 * AuditInfoDto. ContentId and MapObjectId are fixed once built, while the text and audit info stay
 * settable.
 */
using System;
using Dorvorio.Core.Comments;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Models.Comments
{
    public class CommentDto : IContentModel
    {
        public string ContentType => "Comment";
        public Guid ContentId { get; }
        public Guid MapObjectId { get; }
        public string CommentText { get; set; }
        public AuditInfoDto AuditInfo { get; set; }

        public CommentDto(Guid contentId, Guid mapObjectId, string commentText, AuditInfo auditInfo)
        {
            ContentId = contentId;
            MapObjectId = mapObjectId;
            CommentText = commentText;
            AuditInfo = new AuditInfoDto(auditInfo);
        }

        /// <summary>
        /// Newtonsoft picks this overload when deserializing, so the audit info arrives already in
        /// DTO form and is kept as is.
        /// </summary>
        [JsonConstructor]
        public CommentDto(Guid contentId, Guid mapObjectId, string commentText, AuditInfoDto auditInfo)
        {
            ContentId = contentId;
            MapObjectId = mapObjectId;
            CommentText = commentText;
            AuditInfo = auditInfo;
        }

        public CommentDto(Comment comment)
        {
            ContentId = comment.ContentId;
            MapObjectId = comment.MapObjectId;
            CommentText = comment.CommentText;
            AuditInfo = new AuditInfoDto(comment.AuditInfo);
        }
    }
}
