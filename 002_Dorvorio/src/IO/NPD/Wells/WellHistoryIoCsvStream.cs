/*
 * Turns a CSV string into well history records by wrapping its UTF-8 bytes in a memory stream and
 * handing a reader over it to WellHistoryIoUtils.Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
	public class WellHistoryIoCsvStream : IWellHistoryIo
	{
		public List<IWellHistory> Load(string source)
		{
			var wellHistories = new List<IWellHistory>();

			try
			{
				var stream = new MemoryStream(Encoding.UTF8.GetBytes(source));
				var sr = new StreamReader(stream);
				wellHistories = WellHistoryIoUtils.Parse(sr);
			}
			catch (EndOfStreamException e)
			{
				// End-of-stream failures are only logged, so the caller then gets the empty list
				// created above.
				Console.WriteLine("CSV stream failed: " + e.Message + ".");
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
