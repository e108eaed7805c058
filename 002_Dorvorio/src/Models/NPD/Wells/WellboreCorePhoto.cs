/*
 * Holds one core photo record of a wellbore: its title, image URL, ids and update date, with every
 * property settable.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    /// <summary>
    /// A photo of a core, linked to the core by CoreNumber.
    /// </summary>
    public class WellboreCorePhoto : IWellboreCorePhoto
    {
        public string WellboreName { get; set; }
        /// <summary>
        /// CoreNumber is a plain int taken from the constructor. This class holds no reference to
        /// the core itself, so a photo is matched to its core by comparing values.
        /// </summary>
        public int CoreNumber { get; set; }
        public string CorePhotoTitle { get; set; }
        public string ImageUrl { get; set; }
        public int WellboreNpdId { get; set; }
        public DateTime DateUpdated { get; set; }

        public WellboreCorePhoto(string wellboreName, int coreNumber, string corePhotoTitle, string imageUrl,
            int wellboreNpdId, DateTime dateUpdated)
        {
            WellboreName = wellboreName;
            CoreNumber = coreNumber;
            CorePhotoTitle = corePhotoTitle;
            ImageUrl = imageUrl;
            WellboreNpdId = wellboreNpdId;
            DateUpdated = dateUpdated;
        }
    }
}
