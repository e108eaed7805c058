/*
 * Serializable table of column names and string-keyed rows of cell strings.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.DataTable
{
    [Serializable]
    public class TableDataDto
    {
        public List<string> Columns { get; set; }
        public Dictionary<string, List<string>> Rows { get; set; }
    }
}
