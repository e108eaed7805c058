/*
 * Loads wellbore core photo records from a CSV file path by opening it as UTF-8 and handing the
 * reader to WellboreCorePhotoIoUtils.Parse. The using declaration disposes the reader when the try
 * block ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
  public class WellboreCorePhotoIoCsvFile : IWellCorePhotoIo
  {
    public List<IWellboreCorePhoto> Load(string source)
    {
      var wellCorePhotos = new List<IWellboreCorePhoto>();

      try
      {
        using var sr = new StreamReader(source, Encoding.UTF8);
        wellCorePhotos = WellboreCorePhotoIoUtils.Parse(sr);
      }
      catch (DirectoryNotFoundException e)
      {
        // A missing directory or file is logged and an empty list is returned. Any other error is
        // logged and rethrown.
        Debug.LogError("Error reading CSV file, Directory not found: " + e.Message);
      }
      catch (FileNotFoundException e)
      {
        Debug.LogError("Error reading CSV file, File not found: " + e.Message);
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
