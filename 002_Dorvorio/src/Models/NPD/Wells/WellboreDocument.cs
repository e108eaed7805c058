/*
 * Holds one document record of a wellbore: its type, name, URL, format, size and dates, with every
 * property settable.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    /// <summary>
    /// A document attached to a wellbore.
    /// </summary>
    public class WellboreDocument : IWellboreDocument
    {
        public string WellboreName { get; set; }
        public string DocumentType { get; set; }
        public string DocumentName { get; set; }
        public string DocumentUrl { get; set; }
        public string DocumentFormat { get; set; }
        /// <summary>
        /// DocumentSize is an int, so it cannot hold a value above int.MaxValue.
        /// </summary>
        public int DocumentSize { get; set; }
        public int WellboreNpdId { get; set; }
        public DateTime DateUpdated { get; set; }
        /// <summary>
        /// dateUpdated precedes datesyncNpd in the constructor, and both are DateTime, so swapping
        /// them compiles unnoticed.
        /// </summary>
        public DateTime DatesyncNpd { get; set; }

        public WellboreDocument(string wellboreName, string documentType, string documentName, string documentUrl,
            string documentFormat, int documentSize, int wellboreNpdId, DateTime dateUpdated, DateTime datesyncNpd)
        {
            WellboreName = wellboreName;
            DocumentType = documentType;
            DocumentName = documentName;
            DocumentUrl = documentUrl;
            DocumentFormat = documentFormat;
            DocumentSize = documentSize;
            WellboreNpdId = wellboreNpdId;
            DateUpdated = dateUpdated;
            DatesyncNpd = datesyncNpd;
        }
    }
}
