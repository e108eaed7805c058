/*
 * Immutable log entry recording one attribute change of a content item, from one string value to
 * another, together with its author.
 */
using System;

namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    public class DataUpdateLogEntry : IDataUpdateLogEntry
    {
        public Guid ContentId { get; }
        public string ContentType { get; }

        public string NameOfAttribute { get; }
        public string ChangeFrom { get; }
        public string ChangeTo { get; }
        public DateTime DateOfChange { get; }
        public string Author { get; }

        public DataUpdateLogEntry(Guid contentId, string contentType, string nameOfAttribute, 
            string changeFrom, string changeTo, string author)
        {
            this.ContentId = contentId;
            this.ContentType = contentType;
            this.NameOfAttribute = nameOfAttribute;
            this.ChangeFrom = changeFrom;
            this.ChangeTo = changeTo;
            // The timestamp is read from the local clock through DateTime.Now at construction and
            // cannot be supplied by the caller.
            this.DateOfChange = System.DateTime.Now;
            this.Author = author;
        }
    }
}
