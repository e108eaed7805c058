using System;
using Dorvorio.Models.Comments;

namespace Dorvorio.Core.Comments
{
    using AuditInfo = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo;

    /// <summary>
    /// A user's comment on a map object, with who wrote it and when.
    /// </summary>
    public class Comment
    {
        /// <summary>
        /// The comment's own content id.
        /// </summary>
        public Guid ContentId { get; }

        /// <summary>
        /// The content id of the map object commented on.
        /// </summary>
        public Guid MapObjectId { get; }

        public string CommentText { get; }

        public AuditInfo AuditInfo { get; }

        public Comment(Guid contentId, Guid mapObjectId, string commentText, AuditInfo auditInfo)
        {
            ContentId = contentId;
            MapObjectId = mapObjectId;
            CommentText = commentText;
            AuditInfo = auditInfo ?? AuditInfo.Empty;
        }

        /// <summary>
        /// A comment as loaded from the cloud; missing audit info reads as empty.
        /// </summary>
        public Comment(CommentDto dto)
            : this(dto.ContentId, dto.MapObjectId, dto.CommentText,
                dto.AuditInfo == null
                    ? null
                    : new AuditInfo(dto.AuditInfo.CreatedBy, dto.AuditInfo.DateCreated, dto.AuditInfo.LastUpdated,
                        dto.AuditInfo.LastUpdatedBy))
        {
        }
    }
}
