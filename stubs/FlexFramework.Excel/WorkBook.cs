// Stand-in for FlexFramework.Excel (Excel workbook reader), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace FlexFramework.Excel
{
    /// <summary>
    /// A workbook (.xlsx or .xls) read at once: its sheets in file order, by index (from 0) or by name.
    /// </summary>
    public class WorkBook : IEnumerable<WorkSheet>
    {
        private readonly List<WorkSheet> _sheets = new List<WorkSheet>();

        static WorkBook()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>Reads the workbook at <paramref name="path"/>.</summary>
        /// <param name="path">File path.</param>
        /// <param name="errors">Kept for the callers; a file that cannot be read throws.</param>
        public WorkBook(string path, IList errors = null)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Read(stream);
            }
        }

        /// <summary>Reads the workbook from a stream.</summary>
        public WorkBook(Stream stream)
        {
            Read(stream);
        }

        /// <summary>Reads the workbook from the bytes of a file.</summary>
        public WorkBook(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                Read(stream);
            }
        }

        /// <summary>Number of sheets.</summary>
        public int Count => _sheets.Count;

        /// <summary>The sheet at <paramref name="index"/> (from 0).</summary>
        public WorkSheet this[int index] => _sheets[index];

        /// <summary>The sheet named <paramref name="name"/>.</summary>
        public WorkSheet this[string name] =>
            _sheets.FirstOrDefault(s => s.Name == name) ?? throw new KeyNotFoundException("No sheet named " + name);

        /// <summary>Whether a sheet named <paramref name="name"/> exists.</summary>
        public bool Contains(string name) => _sheets.Any(s => s.Name == name);

        /// <inheritdoc />
        public IEnumerator<WorkSheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Read(Stream stream)
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<Row>();
                    while (reader.Read())
                    {
                        var cells = new List<Cell>();
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            cells.Add(new Cell(reader.GetValue(c)));
                        }
                        rows.Add(new Row(cells));
                    }
                    _sheets.Add(new WorkSheet(reader.Name, rows));
                }
                while (reader.NextResult());
            }
        }
    }
}
