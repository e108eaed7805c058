/*
 * Reads the wellbore history CSV into IWellHistory objects and splits each history text into
 * titled sections. Parse walks the records by header name, trims the four fields, and hands the
 * history cell to ParseSections. ParseSections wraps every known heading spelling from
 * _possibleHistoryTitles in #_# and *_* markers, strips HTML tags, and then cuts the text at those
 * markers into a title followed by paragraphs. ParseSections_old is a separate splitter that works
 * from paragraph and bold tags instead of markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Common;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
	public static class WellHistoryIoUtils
	{
		/// <summary>
		/// Heading spellings found in the history texts. Entries containing '&gt;' are matched as
		/// HTML-tagged headings, and the others as plain-text lines ending in CRLF. Each entry is
		/// matched literally, so every spacing variant is listed on its own.
		/// </summary>
		private static readonly string[] _possibleHistoryTitles =
		{
			"General\r\n", "General \r\n", ">General<", "Operations\r\n", "Operations \r\n", ">Operations<",
			">Operations:<",
			"Operations and results\r\n", "Operations and results \r\n", ">Operations and results<",
			">Operations and results <", "> Operations and results<",
			"> Operations and results <", ">Operations and result<", ">Testing<", "> Testing<", ">Testing <",
			">Testing:<",
			"Testing\r\n", "Testing \r\n", "Testing  \r\n", ">Test<", "> Test<", ">Test <", "Test\r\n", "Test \r\n",
			">Operationsand results<", ">Production<"
		};

		/// <summary>
		/// Returns one IWellHistory per data row. Any failure is logged with the row count reached
		/// and then rethrown.
		/// </summary>
		public static List<IWellHistory> Parse(TextReader reader)
		{
			var list = new List<IWellHistory>();

			//columns (wellbore_history.csv)
			// "wlbName",					0
			// "wlbHistory",				1
			// "wlbHistoryDateUpdated",		2
			// "datesyncNPD"				3

			var config = new Configuration
			{
				AllowComments = true,
				Delimiter = ","
			};


			var lineNo = 0;
			try
			{
				var csv = new CsvReader(new CsvParser(reader, config));

				// skip first line (header record)
				csv.Read();
				// Read loads the first row and ReadHeader registers it as the header, so the
				// GetField calls below can look fields up by column name, whatever the column
				// order.
				csv.ReadHeader();
				// The header counts as 1, and each stored row adds one, so the logged number is
				// the last row handled successfully.
				lineNo = 1;

				while (csv.Read())
				{
					var wlbName = csv.GetField<string>("wlbName").Trim();
					var wlbHistory = csv.GetField<string>("wlbHistory").Trim();
					var wlbHistoryDateUpdated = csv.GetField<string>("wlbHistoryDateUpdated").Trim();
					var datesyncNPD = csv.GetField<string>("datesyncNPD").Trim();

					var historySections = ParseSections(wlbHistory);

					IWellHistory wellHistory = new WellHistory(wlbName, historySections,
						wlbHistoryDateUpdated, datesyncNPD);

					list.Add(wellHistory);
					lineNo += 1;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine($"Error reading CSV file at line {lineNo} : {e.Message}");
				throw;
			}
			finally
			{
				// Closing in finally means the caller's reader is closed even when the loop
				// throws, so it cannot be read again.
				reader.Close();
			}

			return list;
		}

		/// <summary>
		/// Builds sections from tag structure rather than markers: each piece between closing
		/// paragraph tags is classified by whether it starts with &lt;p or &lt;b and whether it
		/// holds bold text.
		/// </summary>
		public static List<IHistorySection> ParseSections_old(string wellHistory)
		{
			var sections = new List<IHistorySection>();
			// Because '</b></p>' is listed and matched as one separator, a bold title closed by it
			// is cut there as a single unit instead of leaving an extra piece for its trailing
			// '</p>'.
			var paragraphs = wellHistory.Trim().Split(new[] {"</b></p>", "</p>"}, StringSplitOptions.None);

			IHistorySection section = null;
			for (var i = 0; i < paragraphs.Length; i++)
			{
				var paragraph = paragraphs[i];
				paragraph = paragraph.Replace("\r\n", " ").Trim();
				paragraph = paragraph.Replace("<b> </b>", " ");
				paragraph = paragraph.Replace("<b></b>", "");
				paragraph = paragraph.Replace("<html>>", "").Replace("<html>", "").Replace("<htm", "")
					.Replace("</html>", "").Replace("html>", "").Trim();
				paragraph = paragraph.Replace("<div>", "").Replace("</div>", "");
				// textOnly is the piece with all tags removed; pieces that are only markup are
				// skipped on the next line.
				var textOnly = HtmlRemoval.StripTagsCharArray(paragraph).Trim();

				if (textOnly.Length == 0)
					continue;

				// examining the paragraph structure is horrible, because they are somewhat randomly formatted				
				if (paragraph.StartsWith("<p") || paragraph.StartsWith("<b"))
				{
					if (paragraph.Contains("<b>"))
					{
						// When a bold title is followed by a <p in the same piece, the text before
						// the first '<p>' becomes the title and the text after it becomes the
						// section's single paragraph.
						if (paragraph.Contains("</b> <p") || paragraph.Contains("</b>  <p"))
						{
							var temp = paragraph.Split(new[] {"<p>"}, StringSplitOptions.None);
							var title = HtmlRemoval.StripTagsCharArray(temp[0]).Trim();
							var txt = HtmlRemoval.StripTagsCharArray(temp[1]).Trim();
							section = new HistorySection(title);
							section.AddParagraph(txt);
							sections.Add(section);
						}
						else
						{
							// Bold pieces with more than 40 characters of text are treated as body
							// text, not as a title. For example, 'General' followed by 50
							// characters becomes a 'General' section with that text, after every
							// 'General' in it is removed. A 12-character piece instead becomes a
							// title-only section that later paragraphs attach to.
							if (textOnly.Length > 40)
							{
								if (textOnly.StartsWith("General"))
								{
									section = new HistorySection("General");
									textOnly = textOnly.Replace("General", "");
									section.AddParagraph(textOnly);
								}
								else
								{
									section = new HistorySection("");
									section.AddParagraph(textOnly);
								}
							}
							else
							{
								section = new HistorySection(textOnly);
							}

							sections.Add(section);
						}
					}
					else
					{
						// Unbolded paragraphs are added to the most recent section. Only the first
						// piece opens an untitled section for them.
						if (i == 0) //"<p><font color=red>*** No information available at present, will be added later ***</font></p>";
						{
							section = new HistorySection("");
							sections.Add(section);
						}

						section.AddParagraph(textOnly);
					}
				}
				else if (paragraph.Length > 3)
				{
					//there is some text that was not contained in <p> or <b> tag!

					for (var j = 0; j < paragraphs.Length - 1; j++)
					{
						// Find next occurence of either tags...
						var next = paragraph.LastIndexOf("<p");
						if (next < 0)
							next = paragraph.LastIndexOf("<b");

						if (next >= 0 && next < paragraph.Length)
						{
							var untagged = paragraph.Remove(next);
							var tagged = paragraph.Substring(0, next);

							paragraphs[j] = tagged; // current paragraph
							paragraphs[j + 1] = untagged + paragraphs[j + 1]; // next paragraph
						}
					}

					i -= 1; // Redo paragraph check 					
				}
			}

			return sections;
		}

		/// <summary>
		/// Each chunk between '#_#' markers becomes one section, and its pieces between '*_*'
		/// markers are the title followed by the paragraphs. An empty or whitespace-only history
		/// yields no sections.
		/// </summary>
		public static List<IHistorySection> ParseSections(string wellHistory)
		{
			var sections = new List<IHistorySection>();

			// Handle different title markings in html or plain text...
			var titleStart = "#_#";
			var titleEnd = "*_*";

			// Tagged spellings get the markers inside the brackets, so '<b>General</b>' becomes
			// '<b>#_#>General<*_*</b>'. A plain 'General' line ending in CRLF becomes
			// '#_#General*_*', with the CRLF dropped.
			foreach (var title in _possibleHistoryTitles)
			{
				if (title.Contains(">"))
				{
					titleStart = ">#_#";
					titleEnd = "*_*<";
				}
				else
				{
					titleStart = "#_#";
					titleEnd = "*_*";
				}

				wellHistory = wellHistory.Replace(title, titleStart + title.Replace("\r\n", "") + titleEnd);
			}

			// A blank line between two paragraph tags becomes a '*_*' paragraph marker. This step
			// must run before the CRLF replacement below, or the pattern would no longer be found.
			wellHistory = wellHistory.Replace("</p>\r\n\r\n<p", "*_*<p");
			wellHistory = wellHistory.Replace("\r\n", " ");

			// Split sections on title markings...
			var temp = HtmlRemoval.StripTagsCharArray(wellHistory).Trim().Split(new[] {"#_#"},
				StringSplitOptions.RemoveEmptyEntries);

			// Build wellbore histories...
			IHistorySection section = null;

			// Process sections
			for (var i1 = 0; i1 < temp.Length; i1++)
			{
				// Empty pieces are dropped. For example, the chunk 'General*_*text one*_*text two'
				// gives the rows 'General', 'text one' and 'text two'.
				var rows = temp[i1].Split(new[] {"*_*"}, StringSplitOptions.RemoveEmptyEntries);

				// When the first chunk has only one row, that row is kept as a paragraph under a
				// 'General' title instead of being used as the title. This way a history with no
				// recognised heading becomes a single 'General' section.
				if (i1 == 0 && rows.Length == 1)
				{
					section = new HistorySection("General");
					section.AddParagraph(rows[0].Trim());
				}
				else
				{
					section = new HistorySection(rows[0].Trim());
				}

				// Process this sections paragraphs...
				for (var i2 = 1; i2 < rows.Length; i2++)
				{
					section.AddParagraph(rows[i2].Trim());
				}

				sections.Add(section);
			}

			return sections;
		}
	}
}
