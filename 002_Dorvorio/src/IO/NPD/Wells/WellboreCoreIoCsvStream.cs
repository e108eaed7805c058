/*
 * Parses wellbore core records from CSV text held in a string by wrapping its UTF-8 bytes in a
 * memory stream for WellboreCoreIoUtils.Parse. Any failure in that step is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellboreCoreIoCsvStream : IWellboreCoreIo
	{
		public List<IWellboreCore> Load(string source)
		{
			var myWellCores = new List<IWellboreCore>();

			try
			{
				var stream = new MemoryStream(Encoding.UTF8.GetBytes(source));
				var sr = new StreamReader(stream);
				myWellCores = WellboreCoreIoUtils.Parse(sr);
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
