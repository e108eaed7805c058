/*
 * A settable core photo record of one wellbore, with its core number, title, image URL, NPD id and
 * update date.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellboreCorePhoto
    {
        string WellboreName { get; set; }
        int CoreNumber { get; set; }
        string CorePhotoTitle { get; set; }
        string ImageUrl { get; set; }
        int WellboreNpdId { get; set; }
        DateTime DateUpdated { get; set; }
    }
}
