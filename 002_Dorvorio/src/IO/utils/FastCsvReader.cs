/*
 * Streams delimited text and hands back chosen columns in an order the caller gives. The
 * constructor reads the header line and maps each requested column name to its header position.
 * ParseNextLine then fills a reused array with one row's fields, and GetNextValue returns the
 * mapped fields one per call, in the requested order, until the next parse.
 */
using System;
using System.IO;
using System.Text;


namespace Dorvorio.IO.utils
{
    public class FastCsvReader : IDisposable
    {
        private readonly StreamReader reader;
        /// <summary>
        /// Header position of each requested column, in request order; for header id,name,age and
        /// columns age,id it is [2,0].
        /// </summary>
        private readonly int[] sequence;
        private readonly string[] values;
        private readonly StringBuilder builder = new StringBuilder();
        private int lineIndex = -1;
        private char delim;

        public FastCsvReader(Stream stream, params string[] columnSequence)
            : this(stream, Encoding.Default, columnSequence)
        {
        }

        public FastCsvReader(Stream stream, Encoding encoding, params string[] columnSequence)
            : this(stream, encoding, ',', columnSequence)
        {
        }

        public FastCsvReader(Stream stream, Encoding encoding, char delim, params string[] columnSequence)
        {
            reader = new StreamReader(stream, encoding);
            this.delim = delim;

            var line = reader.ReadLine();
            if (string.IsNullOrEmpty(line))
                throw new ArgumentException("Stream missing column names.", nameof(stream));

            sequence = new int[columnSequence.Length];
            // The header is split on the delimiter without quote handling, and column names must
            // match it exactly.
            values = line.Split(delim);

            for (var index = 0; index < columnSequence.Length; index++)
            {
                var columnIndex = Array.IndexOf(values, columnSequence[index]);
                if (columnIndex == -1)
                    throw new ArgumentException("Column in sequence missing from stream.", nameof(columnSequence));

                sequence[index] = columnIndex;
            }
        }

        public bool ParseNextLine()
        {
            if (reader.EndOfStream)
                return false;

            // Fields are counted rather than lines: a newline outside quotes ends a field just as
            // the delimiter does, and the loop stops once it has read the header's number of
            // fields.
            for (var index = 0; index < values.Length;)
            {
                var inQuote = false;
                while (true)
                {
                    var value = reader.Read();
                    if (value == -1)
                    {
                        // Running out of data is accepted only while filling the last field, which
                        // covers a final row with no trailing newline.
                        if (index != values.Length - 1)
                            return false;

                        values[index++] = builder.ToString();
                        builder.Clear();
                        break;
                    }

                    var c = (char)value;

                    if (c == '\r') continue;

                    if (c == '"')
                    {
                        // Quote characters are dropped and only toggle whether delimiters and
                        // newlines count as separators.
                        inQuote = !inQuote;
                        continue;
                    }

                    if (!inQuote)
                        if (c == delim || c == '\n')
                        {
                            values[index++] = builder.ToString();
                            builder.Clear();
                            break;
                        }

                    // Leading whitespace of a field is skipped; inner and trailing whitespace is
                    // kept.
                    if (char.IsWhiteSpace(c) && builder.Length == 0)
                        continue;

                    builder.Append(c);
                }
            }

            lineIndex = 0;
            return true;
        }

        public string GetNextValue()
        {
            if (lineIndex == -1)
                throw new InvalidOperationException("GetNextValue called before calling ParseNextLine.");

            if (lineIndex >= sequence.Length)
                throw new InvalidOperationException("All values for parsed line already returned.");

            return values[sequence[lineIndex++]];
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
