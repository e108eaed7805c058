/*
 * A settable document entry of one wellbore, with its type, name, URL, format, integer size, NPD
 * id, and update and sync dates.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellboreDocument
    {
        string WellboreName { get; set; }
        string DocumentType { get; set; }
        string DocumentName { get; set; }
        string DocumentUrl { get; set; }
        string DocumentFormat { get; set; }
        int DocumentSize { get; set; }
        int WellboreNpdId { get; set; }
        DateTime DateUpdated { get; set; }
        DateTime DatesyncNpd { get; set; }
    }
}
