using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.AuditInfo;
using Dorvorio.Core.Comments;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.Comments;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Pres.MapObjects;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class CommentManager : AbstractManager
    {
        private const  string                 ContentType   = "Comment";
        private const  string                 FileName      = "Comment.json";
        private static CommentManager         _instance;
        public event   Action<List<Comment>> OnGotComments;

        public Comment[] GetAll()
        {
            return _all.ToArray();
        }


        public static CommentManager Instance => GetInstance(ref _instance);


        protected override void Init()
        {

        }

        /// <summary>
        /// Create a comment and upload it to cosmos. The content is created first and the comment is then added to it.
        /// When a comment is uploaded, the comments are loaded again.
        /// </summary>
        public void CreateAndUploadComment(MapObject mapObject, string text)
        {
            // The comment's own id is new, while the map object's id links it to its target so it
            // can be reloaded later.
            Comment comment = new Comment(
                Guid.NewGuid(),
                mapObject.ContentId,
                text,
                Dorvorio.Core.AuditInfo.AuditInfoUtils.GetCurrent());

            UploadComment(comment);
        }

        private void UploadComment(Comment comment)
        {
            CommentDto commentDto = new CommentDto(comment);
            string       jsonString = JsonConvert.SerializeObject(commentDto);
            byte[]       bytes      = System.Text.Encoding.UTF8.GetBytes(jsonString);

            // The content record must exist before the file is attached, so AddToCosmos runs only
            // in CreateContent's callback; the create response is not checked.
            SessionManager.Instance.WebClient.CreateContent(comment.ContentId, ContentType,
                (req, res) =>
                {
                    SessionManager.Instance.WebClient.AddToCosmos(
                        comment.ContentId, FileName, bytes,
                        (request, response) => { OnGotCommentUploaded(request, response, comment.MapObjectId); });
                });
        }

        private void OnGotCommentUploaded(HTTPRequest req, HTTPResponse res, Guid id)
        {
            // A failed upload is logged. The reload still runs, since listeners leave their
            // uploading state only when the next comment batch arrives.
            if (res == null || !res.IsSuccess)
            {
                Debug.LogError($"Comment upload failed: {(res == null ? req?.Exception?.Message : res.Message)}");
            }

            LoadCommentsWithId(id);
        }

        public void LoadCommentsForMapObject(MapObject mapObject)
        {
            LoadCommentsWithId(mapObject.ContentId);
        }

        private void LoadCommentsWithId(Guid id)
        {
            // Fetches every comment of the content type, and the result is then filtered by the
            // given id.
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfType(ContentType,
                (req, res) =>
                {
                    // Failed requests raise no event, so listeners never hear about them.
                    if (res != null && res.IsSuccess)
                    {
                        var items = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText)
                                               .result;

                        var list =
                            JsonConvert.DeserializeObject<List<CommentDto>>(items.ToString())
                                       .Select(x => new Comment(x))
                                       .Where(x => x.MapObjectId == id)
                                       .ToList();

                        // The loaded list is passed to listeners but not stored in the list GetAll
                        // returns.
                        OnGotComments?.Invoke(list);
                    }
                });
        }

        private readonly List<Comment> _all = new();
    }
}
