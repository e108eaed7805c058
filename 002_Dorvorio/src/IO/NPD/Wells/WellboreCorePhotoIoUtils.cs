/*
 * Converts wellbore core photo CSV rows into WellboreCorePhoto objects, looking up each column by
 * header name. Missing fields are reported through a logging callback instead of an exception. Any
 * other failure stops the read and is logged with the line reached, and the photos parsed so far
 * are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
  public static class WellboreCorePhotoIoUtils
  {
    public static List<IWellboreCorePhoto> Parse(TextReader reader)
    {
      var wellCorePhotos = new List<IWellboreCorePhoto>();
      // columns (wellbore_core_photo.csv)
      // "wlbName",                                            0
      // "wlbCoreNumber",                                      1
      // "wlbCorePhotoTitle",                                  2
      // "wlbCorePhotoImgUrl",                                 3
      // "wlbNPDID_wellbore",                                  4
      // "wlbCorePhotoDateUpdated"                             5

      var lineNo = 1;
      var config = new Configuration
      {
        AllowComments = true,
        Delimiter = ",",
        HasHeaderRecord = true,
        TrimOptions = TrimOptions.Trim,
        MissingFieldFound = null
      };

      // This replaces the null set in the initializer. A missing column is now logged with its
      // header names and index instead of throwing.
      config.MissingFieldFound = (headerNames, index, context) =>
      {
        var text = $"Field with names ['{string.Join("', '", headerNames)}'] at index '{index}' was not found. ";
        Debug.Log(text);
      };

      var csv = new CsvReader(new CsvParser(reader, config));

      // skip header record
      try
      {
        csv.Read();
        csv.ReadHeader();

        while (csv.Read())
        {
          var wlbName = csv.GetField<string>("wlbName");
          var wlbCoreNumber = Conversions.ParseInt(csv.GetField("wlbCoreNumber"));
          var wlbCorePhotoTitle = csv.GetField<string>("wlbCorePhotoTitle");
          var wlbCorePhotoImgUrl = csv.GetField<string>("wlbCorePhotoImgUrl");
          var wlbNPDID_wellbore = Conversions.ParseInt(csv.GetField("wlbNPDID_wellbore"));
          var wlbCorePhotoDateUpdated = Conversions.ParseDate(csv.GetField<string>("wlbCorePhotoDateUpdated"));

          wellCorePhotos.Add(new WellboreCorePhoto(wlbName, wlbCoreNumber,
            wlbCorePhotoTitle, wlbCorePhotoImgUrl, wlbNPDID_wellbore, wlbCorePhotoDateUpdated));
          lineNo++;
        }
      }
      catch (Exception e)
      {
        // Errors from the loop are logged here and not rethrown, so callers receive a partial list
        // rather than an exception.
        Debug.LogError($"Error reading CSV file at line {lineNo} : {e.Message}");
      }

      return wellCorePhotos;
    }
  }
}
