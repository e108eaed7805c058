/*
 * Parses core-photo CSV text held in a string, not a path. The text is encoded as UTF-8 into a
 * MemoryStream and read back through a StreamReader by WellboreCorePhotoIoUtils.Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dorvorio.IO.NPD.Wells;
using Dorvorio.Models.NPD.Wells;


namespace Dorvorio.IO.NOD.Wells{
    public class WellboreCorePhotoIoCsvStream : IWellCorePhotoIo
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
                // A null source makes GetBytes throw ArgumentNullException, which is logged and
                // rethrown below.
                var bytes = Encoding.UTF8.GetBytes(source);
                var stream = new MemoryStream(bytes);
                    
                var textFieldReader = new StreamReader(stream);
                
                coreList = WellboreCorePhotoIoUtils.Parse(textFieldReader);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                // Unlike the file variant, every exception that reaches here is rethrown, so no
                // empty list is returned for it.
                throw;
            }

            return coreList;
        }
    }
}
