/*
 * Opens a core-photo CSV file by path, hands the reader to WellboreCorePhotoIoUtils.Parse and
 * returns its list. Because the StreamReader is created inside the try, a missing directory or
 * file is logged and an empty list is returned. Any other exception from the open or from Parse is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.IO.NPD.Wells;

namespace Dorvorio.IO.NOD.Wells{
    public class WellboreCorePhotoIoCsvFile : IWellCorePhotoIo
    {
        /*
         * Sample header row and data:
         * wlbName,wlbCoreNumber,wlbCorePhotoTitle,wlbCorePhotoImgUrl,wlbNPDID_wellbore,wlbCorePhotoDateUpdated
         * 34/4-1, 1, Lithology file,https://factpages.npd.no/ImageLibrary/Pages/LargeImage.aspx?IPTT_ID=976&IPT_ID=2797, 1081, 2023-06-20T02:25:56.448086Z
         */
        public List<IWellboreCorePhoto> Load(string source)
        {
            List<IWellboreCorePhoto> coreList = new List<IWellboreCorePhoto>();
            try
            {
                coreList = WellboreCorePhotoIoUtils.Parse(new StreamReader(source));
            }
            catch (DirectoryNotFoundException ex)
            {
                Debug.LogError("Error reading CSV file, Directory not found: " + ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Debug.LogError("Error reading CSV file, File not found: " + ex.Message);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                // A bare throw keeps the original stack trace, so callers still see unexpected
                // failures.
                throw;
            }

            return coreList;
        }
    }
}
