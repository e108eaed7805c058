/*
 * Parses wellbore core photo records from CSV text held in a string by wrapping its UTF-8 bytes in
 * a memory stream and reader for WellboreCorePhotoIoUtils.Parse. Any failure in that step is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
  public class WellboreCorePhotoIoCsvStream : IWellCorePhotoIo
  {
    public List<IWellboreCorePhoto> Load(string source)
    {
      var wellCorePhotos = new List<IWellboreCorePhoto>();

      try
      {
        wellCorePhotos =
          WellboreCorePhotoIoUtils.Parse(
            new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(source))));
      }
      catch (Exception e)
      {
        Debug.LogError(e);
        throw;
      }

      return wellCorePhotos;
    }
  }
}
