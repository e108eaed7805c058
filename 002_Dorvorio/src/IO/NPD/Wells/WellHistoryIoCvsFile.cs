/*
 * Loads well history records from a CSV file path by opening it as UTF-8 and passing the reader to
 * WellHistoryIoUtils.Parse, which closes the reader when it is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Common;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
	internal class WellHistoryIoCvsFile : IWellHistoryIo
	{
		public List<IWellHistory> Load(string source)
		{
			var wellHistories = new List<IWellHistory>();

			try
			{
				var sr = new StreamReader(source, Encoding.UTF8);
				wellHistories = WellHistoryIoUtils.Parse(sr);
			}
			catch (FileNotFoundException)
			{
				// A missing file is logged and not rethrown, so callers get an empty list.
				Console.WriteLine("CSV file not found: " + source);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				throw;
			}

			return wellHistories;
		}
	}
}
