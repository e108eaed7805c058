/*
 * Loads wellbore core records from a CSV file path by opening it as UTF-8 and handing the reader
 * to WellboreCoreIoUtils.Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellboreCoreIoCsvFile : IWellboreCoreIo
	{
		public List<IWellboreCore> Load(string source)
		{
			var myWellCores = new List<IWellboreCore>();

			try
			{
				// The using declaration disposes the reader when the try block ends, whether
				// parsing succeeds or fails.
				using var sr = new StreamReader(source, Encoding.UTF8);
				myWellCores = WellboreCoreIoUtils.Parse(sr);
			}
			catch (DirectoryNotFoundException e)
			{
				// A missing directory or file is only logged and gives an empty list. Any other
				// error is logged and rethrown.
				Console.WriteLine("Error reading CSV file: " + e.Message);
			}
			catch (FileNotFoundException e)
			{
				Console.WriteLine("Error reading CSV file: " + e.Message);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				throw;
			}

			return myWellCores;
		}
	}
}
